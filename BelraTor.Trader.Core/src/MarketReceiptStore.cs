/*
 * Keeps receipt references on disk as one JSON file per receipt id, grouped in a folder per
 * trading account. The account folder and each file name are SHA-256 hex hashes, so Save, Read and
 * Forget all find the same file from the same server, login and id. Save replaces any earlier file
 * for that id. Read skips files whose content does not match their name.
 */
namespace BelraTor.Trader.Core;

public sealed record MarketReceiptReference(string Id, int SymbolId, long ConfirmedUs);

public sealed class MarketReceiptStore(string root) {
	private static string Hash(string value) => Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(value)));
	/// <summary>
	/// Server id, URL and invariant-culture login are joined with newlines before hashing, so each
	/// account gets one fixed folder name.
	/// </summary>
	private string AccountFolder(ServerProfile server, long login) => Path.Combine(root, Hash($"{server.ServerId}\n{server.Url}\n{login.ToString(System.Globalization.CultureInfo.InvariantCulture)}"));
	public void Save(ServerProfile server, long login, MarketReceiptReference entry) {
		var directory = AccountFolder(server, login);
		Directory.CreateDirectory(directory);
		var path = Path.Combine(directory, Hash(entry.Id) + ".json");
		// The JSON is written and flushed to a uniquely named temporary file first, then moved
		// over the target, so readers see either the old file or the complete new one.
		var temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
		try {
			using (var stream = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write, FileShare.None)) {
				System.Text.Json.JsonSerializer.Serialize(stream, entry);
				stream.Flush(true);
			}
			File.Move(temporary, path, true);
		} finally { File.Delete(temporary); }
	}
	public IEnumerable<MarketReceiptReference> Read(ServerProfile server, long login) {
		var directory = AccountFolder(server, login);
		if (!Directory.Exists(directory)) yield break;
		foreach (var path in Directory.EnumerateFiles(directory, "*.json")) {
			var entry = System.Text.Json.JsonSerializer.Deserialize<MarketReceiptReference>(File.ReadAllText(path));
			// An entry is kept only if its id is 1 to 64 characters long and hashes to its own
			// file name.
			if (entry is { Id.Length: > 0 and <= 64 } && Hash(entry.Id) == Path.GetFileNameWithoutExtension(path)) yield return entry;
		}
	}
	public void Forget(ServerProfile server, long login, string id) {
		var directory = AccountFolder(server, login);
		if (Directory.Exists(directory)) File.Delete(Path.Combine(directory, Hash(id) + ".json"));
	}
}
