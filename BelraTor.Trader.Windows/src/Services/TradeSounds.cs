using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Media;
using System.Windows;

namespace BelraTor.Trader.Windows.Services;

/// <summary>
/// The tones of orders and positions.
/// Muting a tone is a name in AppSettings.MutedSounds, not the whole sounds; on QA they stay off.
/// </summary>
public static class TradeSounds
{
    /// <summary>
    /// The member names are also the muted names stored in settings and, with the first letter
    /// lowered, the sound file names; renaming one changes both.
    /// </summary>
    public enum Sound { Open, Close, TakeProfit, StopLoss, StopOut, Placed, Filled, Rejected, Alert }

    // The tones loaded so far, kept for as long as the program runs.
    private static readonly Dictionary<Sound, SoundPlayer> Players = new();

    /// <summary>
    /// The weight of a tone: within a quarter second of the last tone only one that weighs
    /// more plays over it.
    /// </summary>
    private static int Rank(Sound sound) => sound switch
    {
        Sound.StopOut => 5,
        Sound.TakeProfit or Sound.StopLoss => 4,
        Sound.Rejected or Sound.Alert => 3,
        Sound.Open or Sound.Close or Sound.Filled => 2,
        _ => 1,
    };

    /// <summary>
    /// The last tone that actually played. Dropped or missing tones leave it alone, so they never
    /// stretch the quarter second.
    /// </summary>
    private static (Sound Sound, DateTime At)? _last;

    /// <summary>
    /// Within a quarter second of the last tone, a tone that weighs no more is dropped: alerts
    /// and deals arrive in bursts, and a second tone over one already playing smears both.
    /// </summary>
    public static void Play(Sound sound)
    {
        // With no settings loaded, nothing is muted.
        if (AppHost.IsQa || AppHost.Settings is { } s && (!s.Sounds || s.MutedSounds.Contains(sound.ToString())))
            return;
        var now = DateTime.UtcNow;
        // Example: a StopLoss (4) plays, a Filled (2) 0.1 s later is dropped, and a StopOut (5)
        // 0.1 s later plays. A tone of equal weight is dropped too.
        if (_last is { } last && (now - last.At).TotalSeconds < 0.25 && Rank(sound) <= Rank(last.Sound))
            return;
        if (Player(sound) is not { } player)
            return;
        player.Play();
        _last = (sound, now);
    }

    /// <summary>
    /// Plays a tone whatever the settings mute, for trying it out; not on QA.
    /// </summary>
    public static void Preview(Sound sound)
    {
        // This leaves the last tone alone, so a preview is never damped and damps nothing.
        if (!AppHost.IsQa)
            Player(sound)?.Play();
    }

    /// <summary>
    /// A deal says what became of a position or an order: opening, filling, or which condition
    /// closed it. Anything older than fifteen seconds is a reconnect catching up, not news.
    /// </summary>
    public static void PlayFor(Deal deal)
    {
        // TimeUs is in microseconds, so the clock's milliseconds are scaled by 1000 and 15_000_000
        // is fifteen seconds. A deal stamped ahead of the clock still plays.
        if (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 1000 - deal.TimeUs > 15_000_000)
            return;
        var sound = deal.Kind switch
        {
            DealKind.Opened when deal.Reason == DealReason.Pending => Sound.Filled,
            DealKind.Opened => Sound.Open,
            DealKind.Closed when deal.Reason == DealReason.Sl => Sound.StopLoss,
            DealKind.Closed when deal.Reason == DealReason.Tp => Sound.TakeProfit,
            DealKind.Closed when deal.Reason == DealReason.StopOut => Sound.StopOut,
            DealKind.Closed => Sound.Close,
            _ => (Sound?)null,
        };
        if (sound is { } s)
            Play(s);
    }

    /// <summary>Loads a tone once and remembers it; null when the resource is missing.</summary>
    private static SoundPlayer? Player(Sound sound)
    {
        if (Players.TryGetValue(sound, out var loaded))
            return loaded;
        // Example: TakeProfit looks for takeProfit.wav.
        var name = char.ToLowerInvariant(sound.ToString()[0]) + sound.ToString()[1..];
        try
        {
            var stream = Application.GetResourceStream(new Uri($"pack://application:,,,/Assets/Sounds/{name}.wav"))?.Stream;
            if (stream is null)
                return null;
            var player = new SoundPlayer(stream);
            player.Load();
            return Players[sound] = player;
        }
        catch (IOException) { return null; }
    }
}
