using System.IO;
using System.Text.Json;

namespace BelraTor.Updates;

/// <summary>
/// Our own memory across restarts: the last update verdict, the versions to skip and
/// the versions made previous.
/// </summary>
public sealed class UpdateState
{
	public string LastResult { get; set; } = string.Empty;
	public string LastVersion { get; set; } = string.Empty;
	public string LastDetail { get; set; } = string.Empty;
	public long LastAt { get; set; }

	/// <summary>
	/// The verdict has been shown to the user, so a later launch does not show it again.
	/// </summary>
	public bool LastShown { get; set; }

	public List<string> SkipVersions { get; set; } = [];
	public List<string> MadePrevious { get; set; } = [];

	public static UpdateState Load(string file)
	{
		try
		{
			// A missing file or a JSON null both give a fresh state.
			return File.Exists(file)
				? JsonSerializer.Deserialize<UpdateState>(File.ReadAllBytes(file), UpdateManifest.Json)
					?? new UpdateState()
				: new UpdateState();
		}
		catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
		{
			// State is memory, not authority.
			return new UpdateState();
		}
	}

	public void Save(string file)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(file)!);
		// Writing to a temp file and then moving it means an interrupted save leaves the previous
		// file whole.
		string temp = file + ".tmp";
		File.WriteAllBytes(temp, JsonSerializer.SerializeToUtf8Bytes(this, UpdateManifest.Json));
		File.Move(temp, file, overwrite: true);
	}

	/// <summary>
	/// <paramref name="version"/> is the VERSION that was tried, never the relaunched
	/// copy's own.
	/// </summary>
	public void Record(string result, string version, string detail)
	{
		LastResult = result;
		LastVersion = version;
		LastDetail = detail;
		LastAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		// A new verdict is always shown again, even if an earlier one was marked shown.
		LastShown = false;
		// A rolled-back version is remembered as one to skip.
		if (result == "rolled_back" && !SkipVersions.Contains(version))
		{
			SkipVersions.Add(version);
		}
	}
}
