/*
 * Asks the user how to start a robot on a chart and returns the chosen parameter values with
 * account limits, or null when nothing is confirmed. When AutoLimits is set, it skips the window
 * and returns each parameter's default with those limits. Otherwise it builds a modal form with
 * one number box per parameter, prefilled from its default, plus four limit boxes. The start
 * handler validates every box and, only if all pass, stores the result and closes the window.
 * ShowDialog blocks until the window closes, and the stored result is returned afterwards.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using BelraTor.Algo;
using BelraTor.Algo.Hosting;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.ViewModels;
using BelraTor.Trader.Windows.Views;

namespace BelraTor.Trader.Windows.Algo;

/// <summary>Robot start dialog: parameters + the account limits guard.</summary>
public static class RobotStartDialog
{
	/// <summary>Limits every start uses without asking; when null the
	/// dialog is shown.</summary>
	public static Trader.Algo.RobotLimits? AutoLimits { get; set; }

	public sealed record Choice(Dictionary<string, double> Parameters, Trader.Algo.RobotLimits Limits);

	public static async Task<Choice?> AskAsync(MetaMsg meta, ChartViewModel chart)
	{
		// A duplicate parameter Id would make ToDictionary throw before any window opens.
		var defaults = meta.Params.ToDictionary(p => p.Id, p => p.Default);
		if (AutoLimits is { } auto)
			return new Choice(defaults, auto);   // automated start: same call path, no dialog
		await Task.Yield();                                   // never open a modal synchronously
		var session = chart.Session;
		var fields = new List<(string Label, UIElement Input)>();

		var boxes = new Dictionary<string, TextBox>();
		foreach (var p in meta.Params)
		{
			// Doubles show up to five decimals and other types show whole numbers, for example
			// 0.123456 displays as "0.12346", in the invariant format the click handler parses
			// back.
			var box = Views.Dialogs.NumberBox(p.Default.ToString(p.Type == "double" ? "0.#####" : "0", CultureInfo.InvariantCulture));
			boxes[p.Id] = box;
			fields.Add((p.Name, box));
		}
		var maxLots = Views.Dialogs.NumberBox("0.10") ; var maxOpen = Views.Dialogs.NumberBox("3");
		var perMinute = Views.Dialogs.NumberBox("30"); var marginShare = Views.Dialogs.NumberBox("50");
		fields.Add((Loc.Get("Algo_LimitLots"), maxLots));
		fields.Add((Loc.Get("Algo_LimitOpen"), maxOpen));
		fields.Add((Loc.Get("Algo_LimitPerMinute"), perMinute));
		fields.Add((Loc.Get("Algo_LimitMargin"), marginShare));

		var summary = Views.Dialogs.Label(
			Loc.Format("Algo_StartOn", meta.Name, chart.Layout.Symbol, chart.Timeframe.Name, session.Login,
			    session.IsDemoAccount ? Loc.Get("Algo_Demo") : Loc.Get("Algo_Live")),
			session.IsDemoAccount ? "TextBrush" : "DownBrush", 12);
		var note = Views.Dialogs.Label(Loc.Get("Algo_StartNote"), "MutedBrush", 12);
		var start = Views.Dialogs.Button(Loc.Get("Algo_Start"), true, true);
		var cancel = Views.Dialogs.Button(Loc.Get("Cancel"), isCancel: true);
		// Only the first meta.Params.Length rows, the robot parameters, get the icon, and the
		// limit rows get none.
		var form = Views.Dialogs.Form(fields.Select((f, i) => (i < meta.Params.Length ? "\uE8EF" : null!, f.Label, f.Input)).ToArray());
		UiAudit.SetSameIconOk(form, true);
		var body = new StackPanel { Children = { summary, note, form, Views.Dialogs.Buttons(start, cancel) } };
		// Index 1 is the note, spaced apart from the summary and the form.
		body.Children[1].SetValue(FrameworkElement.MarginProperty, new Thickness(0, 6, 0, 10));
		var window = Views.Dialogs.Make(Loc.Get("Algo_StartRobot"), body, 460);

		Choice? result = null;
		start.Click += (_, _) =>
		{
			var parameters = new Dictionary<string, double>();
			foreach (var p in meta.Params)
			{
				// An unparsable parameter moves focus to its box and keeps the dialog open with no
				// result set.
				if (!double.TryParse(boxes[p.Id].Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
				{ boxes[p.Id].Focus(); return; }
				parameters[p.Id] = v;
			}
			// Lots must be above zero, the open and per-minute counts at least 1, and the margin
			// share between 1 and 100, or the click does nothing.
			if (Fixed.ParseLots(maxLots.Text) is not { } lots || lots <= 0
			    || !int.TryParse(maxOpen.Text, out var open) || open < 1
			    || !int.TryParse(perMinute.Text, out var rate) || rate < 1
			    || !int.TryParse(marginShare.Text, out var share) || share is < 1 or > 100)
				return;
			result = new Choice(parameters, new Trader.Algo.RobotLimits
			{
				MaxVolumePerOrder = lots,
				MaxOpen = open,
				MaxRequestsPerMinute = rate,
				MaxMarginPercentOfFree = share
			});
			window.Close();
		};
		cancel.Click += (_, _) => window.Close();
		window.ShowDialog();
		// Stays null when the window is closed by Cancel or the title bar.
		return result;
	}
}
