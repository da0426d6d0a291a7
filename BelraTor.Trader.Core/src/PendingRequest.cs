using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading.Channels;
using BelraTor.Contracts.Client.V1;

namespace BelraTor.Trader.Core;

/// <summary>One control instruction waiting for the engine to answer it.</summary>
public sealed class PendingRequest
{
	public PendingRequest(string key, Envelope envelope, string description, int symbolId)
	{
		SymbolId = symbolId;
		Key = key;
		Envelope = envelope;
		Description = description;
		// The wall-clock start is only a timestamp; elapsed time should come from Clock, which is
		// monotonic and unaffected by system clock changes.
		StartedUtc = DateTime.UtcNow;
		Clock = Stopwatch.StartNew();
		// Continuations run asynchronously, so whoever completes this request does not also run
		// the awaiting caller's code inline on its own thread.
		Completion = new(TaskCreationOptions.RunContinuationsAsynchronously);
	}

	// Needed to resolve a pending (conditional) order to a net and ask its price
	// (a pending order's placement report carries no UI price — get_bid_ask gives it).
	// −1 for requests that don't carry a symbol (they then have no net to reconcile against).
	public int SymbolId { get; }
	public string Key { get; }
	public Envelope Envelope { get; }
	public string Description { get; }
	public DateTime StartedUtc { get; }
	public Stopwatch Clock { get; }

	/// <summary>
	/// True once the engine reported this instruction Unknown. A conditional order
	/// that verifiably rested is then still decided by observation — it stays on the
	/// ladder, pending, so Cancel works and nothing leaks. A market order
	/// cannot rest, so <c>Apply</c> rejects it.
	/// </summary>
	public bool Unknown { get; set; }

	internal long LastLookupTicks { get; set; }

	internal TaskCompletionSource<OrderOutcome> Completion { get; }
}

/// <summary>A resting order that left the character board, plus what the engine said about it.</summary>
public sealed record ClosedOrder(
	PendingOrder Order,
	long RemovedUs,
	bool Filled,
	bool Expired = false,
	string Reason = "");
