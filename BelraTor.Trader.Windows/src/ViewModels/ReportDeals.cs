using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;

namespace BelraTor.Trader.Windows.ViewModels;

/// <summary>
/// The deal history an account report prints. It is read once and then kept with the account it
/// was read for; it is read again when the report is loaded once more. When the provider cannot
/// serve the whole history, the report is worked out from the deals of the sign-in.
/// </summary>
public sealed class ReportDeals(TradingSession session, Func<bool> serverHistory)
{
    private readonly TradingSession _session = session;
    private readonly Func<bool> _serverHistory = serverHistory;
    private List<Deal>? _history;
    private string _account = string.Empty;

    /// <summary>True when the whole history was read from the provider.</summary>
    public bool Whole => _history != null;

    /// <summary>True while the history is being read.</summary>
    public bool Loading { get; private set; }

    /// <summary>How many deals are in already.</summary>
    public int Read { get; private set; }

    /// <summary>True when the history read belongs to the account signed in now.</summary>
    public bool IsCurrent => _account == AccountKey;

    /// <summary>
    /// With no server the key is "|" followed by the login.
    /// </summary>
    private string AccountKey => $"{_session.Server?.Url}|{_session.Login}";

    /// <summary>
    /// Reads the whole deal history page by page. When it cannot be read whole, a warning goes to
    /// the journal and the report falls back on the deals of the sign-in.
    /// </summary>
    public async Task LoadAsync(Action progress)
    {
        // The key is taken before any await, so a load started later replaces it and this one can
        // tell it was overtaken.
        _account = AccountKey;
        // Cleared first: while the read runs, Whole is false and Deals serves the sign-in deals
        // only.
        _history = null;
        Read = 0;
        // With provider history off, nothing is read: Loading stays false and the report keeps to
        // the sign-in deals.
        if (!_serverHistory())
        {
            return;
        }
        Loading = true;
        progress();
        var deals = new List<Deal>();
        // A copy of the key this load started with, compared once the scan returns.
        string account = _account;
        var (_, incomplete) = await TradeHistoryPager.ScanAsync(
            _session.TradeHistoryAsync,
            TradeHistoryKind.TradeHistoryDeals,
            0,
            0,
            page =>
            {
                deals.AddRange(page.Deals);
                Read = deals.Count;
                progress();
            });
        if (account != _account)
        {
            // Another load started while this one was reading: its history is the one now.
            return;
        }
        Loading = false;
        if (incomplete is null)
        {
            // Only a complete read is kept; pages of a partial read are dropped, not merged.
            _history = deals;
        }
        else
        {
            _session.Log(
                "App",
                "The account report could not read the whole history (" + incomplete + "): it is worked out from the deals of the sign-in",
                JournalLevel.Warning);
        }
        progress();
    }

    /// <summary>The deals an account report prints: the whole read once, else the ones that fired since the sign-in.</summary>
    public IReadOnlyCollection<Deal> Deals()
    {
        // A history read for another server or login is never mixed into this account's report.
        if (_history == null || !IsCurrent)
        {
            return _session.Deals.ToList();
        }
        // Sign-in deals already in the history are skipped by Id: history 1,2,3 and sign-in 3,4
        // give 1,2,3,4.
        HashSet<long> seen = _history.Select(d => d.Id).ToHashSet();
        return _history.Concat(_session.Deals.Where(d => !seen.Contains(d.Id))).ToList();
    }

    /// <summary>How many deals arrived with the sign-in.</summary>
    public int SignInDeals => _session.Deals.Count;
}
