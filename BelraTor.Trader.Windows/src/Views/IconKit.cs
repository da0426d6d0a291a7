using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BelraTor.Trader.Windows.Views;

public static class IconKit
{
	/// <summary>
	/// null means look the label up, and "none" turns the icon off. On menu items, "value" asks for
	/// the radio mark. Any other string is used as the glyph itself.
	/// </summary>
	public static readonly DependencyProperty GlyphProperty =
		DependencyProperty.RegisterAttached("Glyph", typeof(string), typeof(IconKit), new PropertyMetadata(null));

	public static string GetGlyph(DependencyObject element) => (string)element.GetValue(GlyphProperty);
	public static void SetGlyph(DependencyObject element, string? value) => element.SetValue(GlyphProperty, value);

	/// <summary>
	/// Shared by every window. Writers lock on the set itself, so readers need the same lock. A
	/// label noted twice is kept once.
	/// </summary>
	public static readonly HashSet<string> Missing = [];

	/// <summary>
	/// Keys are string-table keys, not display text; ForText reaches them through their
	/// translations. Values are either an icon-font character or "ico:" plus a name found as the
	/// resource "Ico.&lt;name&gt;".
	/// </summary>
	public static readonly IReadOnlyDictionary<string, string> ByKey = new Dictionary<string, string>
	{
		// Common commands.
		["OK"] = "\xE8FB", ["Yes"] = "\xE8FB", ["No"] = "\xE711", ["Cancel"] = "\xE711",
		["Close"] = "\xE8BB", ["Back"] = "\xE72B", ["Next"] = "\xE72A",
		["Add"] = "\xE710", ["Edit"] = "\xE70F", ["Modify"] = "\xE70F",
		["Delete"] = "\xE74D", ["Clear"] = "\xE74D",
		["Save"] = "\xE74E", ["SaveReport"] = "\xE74E",
		["Copy"] = "\xE8C8", ["CopyAll"] = "\xE8C8", ["Demo_Copy"] = "\xE8C8", ["Demo_Copied"] = "\xE73E",
		["UndoDelete"] = "\xE7A7", ["DefaultLevels"] = "\xE777", ["Place"] = "\xE8FB", ["About"] = "\xE946",
		["Shortcuts"] = "\xE765", ["Options"] = "\xE713", ["OpenLogs"] = "\xE8B7", ["ReconnectNow"] = "\xE72C", ["ManualServer"] = "\xE774",
		["SaveTemplate"] = "\xE74E", ["SaveProfile"] = "\xE74E",
		["NoSaved"] = "\xE946", ["Assist_End"] = "\xE71A",
		["DefaultTemplateMenu"] = "\xF0E3", ["DeleteMenu"] = "\xE74D", ["ColumnsTitle"] = "\xE8A9",
		// Session and terminal chrome.
		["SignIn"] = "\xE8D7", ["SignInButton"] = "\xE8D7",
		["Totp_SignIn"] = "\xE8D7", ["SwitchAccount"] = "\xE8AB", ["AddAccount"] = "\xE77B",
		["OpenDemoAccount"] = "\xE7EE", ["Demo_Open"] = "\xE7EE", ["Demo_StartTrading"] = "\xE768", ["Demo_Opening"] = "\xE895",
		["RemoveAccount"] = "\xE74D", ["SignOut"] = "\xF3B1",
		["Exit"] = "\xE7E8", ["ReadOnly_Trade"] = "\xE72E", ["Offline"] = "\xE783",
		["Profiles"] = "\xE8F1",

		// Order entry and trading.
		["NewOrder"] = "ico:Plus",
		["BuyByMarket"] = "\xE74A", ["SellByMarket"] = "\xE74B", ["OneClick"] = "ico:Bolt",
		["SignalBuy"] = "\xE74A", ["SignalSell"] = "\xE74B",
		["OneClickEnable"] = "ico:Bolt",
		["Trade"] = "\xE8AB", ["CloseAll"] = "\xEA39", ["CloseBuys"] = "\xE70E", ["CloseSells"] = "\xE70D",
		["CloseProfitable"] = "\xE8E1", ["CloseLosing"] = "\xE8E0", ["CloseThisSymbol"] = "\xE71C",
		["ClosePartial"] = "\xEB05",
		["CancelOrder"] = "\xE74D", ["CancelAllOrders"] = "\xE894", ["TrailingStop"] = "\xE8B5", ["PendingHere"] = "ico:Pending",
		["SizeByRisk"] = "\xE8EF",
		["QuickTrade"] = "ico:QuickPanel", ["QuickHide"] = "\xED1A",
		["NewAlert"] = "\xEA8F", ["Alerts"] = "\xEA8F", ["History"] = "\xE81C", ["Journal"] = "\xF000", ["Exposure"] = "\xE9F9", ["PeriodTotals"] = "\xE8EF", ["ConfirmCloseEnable"] = "\xE73A",
		["Reports"] = "\xEAFC",
		// Market watch.
		["MarketWatch"] = "ico:Watch",
		["ShowChart"] = "ico:Candles", ["SymbolToChart"] = "ico:Candles",
		["ChartWindow"] = "\xE8A7", ["Specification"] = "\xE946", ["HideSymbol"] = "\xED1A",
		["ShowHidden"] = "\xE890", ["AllSymbols"] = "\xE8FD",

		["Favorites"] = "\xE734", ["AddFavorite"] = "\xE734",
		// Charts.
		["TickChart"] = "\xE9D9", ["Depth"] = "\xE9D9", ["Depth_Center"] = "\xE9A6",
		["NewChart"] = "\xE710", ["CloseChart"] = "\xE8BB", ["Candles"] = "ico:Candles",
		["Bars"] = "ico:Bars", ["Line"] = "ico:Line", ["HeikinAshi"] = "ico:HeikinAshi", ["Area"] = "ico:Area", ["ChartTypeShort"] = "ico:Candles",
		["Crosshair"] = "ico:Crosshair", ["ToggleGrid"] = "\xE80A", ["ShowGrid"] = "\xE80A",
		["ZoomIn"] = "ico:ZoomIn", ["ZoomOut"] = "ico:ZoomOut",
		["Templates"] = "\xF0E3", ["DrawingsList"] = "\xE8FD",
		["ChartProperties"] = "\xE9E9", ["ChartLayout"] = "\xECA5", ["TileWindows"] = "\xE8A9",
		["Indicators"] = "ico:Indicators", ["Objects"] = "ico:Trend",
		["DeleteObject"] = "\xE74D", ["DeleteAllObjects"] = "\xE74D",
		["ObjectVisibility"] = "\xE890", ["ObjectCommon"] = "\xE713",
		["ChartShowTab"] = "\xE890", ["ChartColorsTab"] = "\xE790",
		["ThemeColors"] = "\xE790", ["ShowAskLine"] = "ico:HLine", ["Timeframes"] = "\xE823",
		// Drawing toolbar.
		["FullScreen"] = "\xE740", ["CursorTip"] = "ico:Cursor", ["MagnetTip"] = "ico:Magnet",
		["Lock"] = "\xE72E", ["Unlock"] = "\xE785", ["LockAll"] = "\xE72E", ["HideAll"] = "\xED1A", ["KeepDrawing"] = "\xE70F", ["RemoveAllDrawings"] = "\xE74D",
		["FavoritesBar"] = "\xE734", ["RemoveFavorite"] = "\xE735",
		["Redo"] = "\xE7A6", ["UndoDrawing"] = "\xE7A7",
		["SaveAsDefault"] = "\xE74E", ["SaveDrawingTemplate"] = "\xE74E", ["ApplyTemplate"] = "\xF0E3",
		["ResetStyle"] = "\xE777", ["DeleteTemplate"] = "\xE74D", ["Clone"] = "\xE8C8", ["VisibilityMenu"] = "\xE890",
		["VisibleAllTimeframes"] = "\xE823", ["VisibleThisTimeframe"] = "\xE823", ["VisibleBelow"] = "\xE823", ["VisibleAbove"] = "\xE823",
		["MagnetOff"] = "ico:Magnet", ["MagnetWeak"] = "ico:Magnet", ["MagnetStrong"] = "ico:Magnet", ["MagnetMenuTip"] = "ico:Magnet",
		["ThemeColor"] = "\xE790",
		["Position_Place"] = "ico:Plus", ["Position_Reverse"] = "ico:Arrows", ["MoreTools"] = "\xE712", ["LineColor"] = "\xE790",
		["Navigator"] = "\xE8F1", ["Toolbox"] = "ico:Toolbox", ["DataWindow"] = "\xE9D5",
		["SoundsOn"] = "\xE767", ["ColumnsShowAll"] = "\xE8A9", ["ColumnsDefault"] = "\xE777",

		// Column labels and form fields.
		["Symbol"] = "\xE8EC", ["Type"] = "\xE8FD", ["Time"] = "\xE823",
		["Price"] = "ico:HLine", ["Volume"] = "\xE9D2", ["Swap"] = "\xE8AB", ["Commission"] = "\xE8C7",
		["Positions"] = "\xE9D2", ["Orders"] = "ico:Pending", ["Deals"] = "\xE8C7", ["ProblemsOnly"] = "\xE7BA",
		["TemplateName"] = "\xE8EC",
		["CloseVolume"] = "\xE81E",
		["SL"] = "ico:StopLoss", ["SignalStop"] = "ico:StopLoss",
		["TP"] = "\xE7C1", ["TrailingPoints"] = "\xE8B5",
		["Expiry"] = "\xE823", ["StopPrice"] = "ico:Bolt",
		["LimitPrice"] = "ico:Target",
		["Server"] = "\xE774", ["Demo_Server"] = "\xE774",
		["Login"] = "\xE77B", ["Demo_Login"] = "\xE77B",
		["Password"] = "\xE8D7", ["Demo_Password"] = "\xE8D7",
		["StayConnected"] = "\xEA18",
		// Sounds.
		["Sound_Open"] = "\xE74A", ["Sound_Close"] = "\xE8BB", ["Sound_TakeProfit"] = "\xE7C1",
		["Sound_StopLoss"] = "ico:StopLoss", ["Sound_StopOut"] = "\xE7BA",
		["Sound_Placed"] = "ico:Pending", ["Sound_Filled"] = "\xE73E", ["Sound_Rejected"] = "\xE783", ["Sound_Alert"] = "\xEA8F",

		// The drawing editor.
		["Description"] = "\xE7C3", ["Color"] = "\xE790", ["LineWidth"] = "\xE76F",
		["LineStyle"] = "ico:Dash", ["RayRight"] = "\xEBE7", ["RayLeft"] = "\xE830",
		["FillShape"] = "\xE91F", ["LockDrawing"] = "\xE72E", ["LevelsPercent"] = "ico:Fibo", ["LevelsBars"] = "ico:Fibo",
		["Deviations"] = "\xE9D9", ["FillOpacity"] = "\xE7A1",
		["TextOnChart"] = "ico:Text", ["FontSize"] = "\xE8E9",
		["PriceKind"] = "\xE8AB",
		["Condition"] = "\xE71C", ["Note"] = "\xE70B", ["Group"] = "\xE716",
		// The instrument specification.
		["Spec_Digits"] = "ico:Ruler", ["Spec_Contract"] = "\xE8A5", ["Spec_Calc"] = "\xE8EF",
		["Spec_Currencies"] = "\xE8C7", ["Spec_Volumes"] = "\xE81E", ["Spec_Leverage"] = "\xE945",
		["Spread"] = "\xE76F", ["Spec_Pip"] = "\xE9F9",
		["Demo_Deposit"] = "\xE8C7",
		["Algo_LimitLots"] = "\xE81E", ["Algo_LimitOpen"] = "\xE8FD", ["Algo_LimitPerMinute"] = "\xE823", ["Algo_LimitMargin"] = "\xE94C",
		// The account card's contact rows.
		["Website"] = "\xE774", ["EmailAddress"] = "\xE715", ["ComplaintsEmail"] = "\xE8BD",
		["Phone"] = "\xE717", ["RegulationStatus"] = "\xEA18",
		// The trend line window.
		["Trend_ShowStats"] = "\xE9F9", ["Trend_AlwaysStats"] = "\xE718",
		["Trend_ArrowStart"] = "\xE7EA", ["Trend_ArrowEnd"] = "\xEA62", ["Trend_Middle"] = "\xECCC", ["Trend_Prices"] = "ico:HLine", ["Trend_Midline"] = "\xE738",
		["Shape_Midline"] = "\xE738",
		["Trend_OneColor"] = "\xE81E", ["Fib_OneColor"] = "\xE81E",
		// The Fibonacci tools.
		["Fib_Percent"] = "\xE94C", ["Fib_ShowLevels"] = "\xE8FD", ["Fib_ShowPrices"] = "ico:HLine", ["Fib_Reverse"] = "\xE8AB", ["Fib_TrendLine"] = "ico:Trend",
		// The annotation.
		["Annot_Background"] = "ico:Panel", ["Annot_Border"] = "ico:Rect", ["Annot_Bold"] = "\xE8DD", ["Annot_Picture"] = "\xE91B", ["Annot_Opacity"] = "\xE793", ["Annot_Icon"] = "\xE76E",
		// Gann, patterns and Elliott waves.
		["Gann_Angles"] = "ico:Gann", ["Pattern_Ratios"] = "ico:Ruler", ["Elliott_Degree"] = "\xE8CB", ["Elliott_Lines"] = "ico:Elliott",
		// The position calculator.
		["Position_Account"] = "\xE77B", ["Position_AccountSize"] = "\xE8C7", ["Position_RiskMode"] = "\xE7BA",
		["Position_RiskLabel"] = "\xE7BA",
		["RiskPercent"] = "\xE7BA",
		["Position_RiskValue"] = "\xE8EF", ["Position_OrderType"] = "ico:Pending", ["Position_Entry"] = "ico:HLine", ["Position_TargetPrice"] = "\xE7C1",
		["Position_StopPrice"] = "ico:StopLoss", ["Position_LockRatio"] = "\xE94C", ["Position_Compact"] = "\xE73F", ["Position_AlwaysShow"] = "\xE718",
		// Volumes.
		["Volume_Bands"] = "ico:Multiply",
		// Automated trading.
		["Algo_Menu"] = "\xE99A", ["Algo_Start"] = "\xE768", ["Algo_Stop"] = "\xE71A",
		["Algo_Log"] = "\xF000", ["Algo_Errors"] = "\xE783", ["Algo_Backtest"] = "\xE81C",
	};

	#region Auto icons for menu items

	/// Turns on automatic icons for a menu item, tab item or button: once
	/// loaded it gets the glyph its own text names, unless its Glyph says
	/// otherwise.
	public static readonly DependencyProperty AutoProperty =
		DependencyProperty.RegisterAttached("Auto", typeof(bool), typeof(IconKit),
			new PropertyMetadata(false, OnAutoChanged));

	public static bool GetAuto(DependencyObject element) => (bool)element.GetValue(AutoProperty);
	public static void SetAuto(DependencyObject element, bool value) => element.SetValue(AutoProperty, value);

	// Drops the cached text lookup so the next call rebuilds it.
	public static void Install() => _byText = null;

	/// Symbol the terminal stack hands over without naming WPF: symbol name
	/// in, source (or null) out. Set at startup; left null, this library
	/// draws nothing for those items.
	public static Func<string, System.Windows.Media.ImageSource?>? SymbolIcon { get; set; }

	static void OnAutoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		// Setting Auto back to false leaves any attached handler in place.
		if (e.NewValue is not true)
		{
			return;
		}
		if (d is MenuItem item)
		{
			// Removing first keeps a repeated true assignment from attaching the handler twice.
			item.Loaded -= OnMenuItemLoaded;
			item.Loaded += OnMenuItemLoaded;
		}
		else if (d is TabItem tab)
		{
			tab.Loaded -= OnTabLoaded;
			tab.Loaded += OnTabLoaded;
		}
		else if (d is ButtonBase button)
		{
			button.Loaded -= OnButtonLoaded;
			button.Loaded += OnButtonLoaded;
		}
	}

	#region Fluent system-icons

	/// Code points the icon fonts map, read once.
	static IDictionary<int, ushort>? _fontMap;

	/// Whether either Segoe icon font draws the glyph.
	public static bool Draws(char glyph)
	{
		// Built on the first call and never refreshed. A family that is not installed is skipped;
		// with neither installed, every glyph reports false.
		if (_fontMap is null)
		{
			var map = new Dictionary<int, ushort>();
			string[] families = { "Segoe MDL2 Assets", "Segoe Fluent Icons" };
			foreach (var family in families)
			{
				if (new Typeface(new FontFamily(family), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal).TryGetGlyphTypeface(out var typeface))
				{
					foreach (var (code, index) in typeface.CharacterToGlyphMap)
					{
						map[code] = index;
					}
				}
			}
			_fontMap = map;
		}
		// The char is looked up as one UTF-16 unit, so code points above U+FFFF can't be asked
		// for.
		return _fontMap.ContainsKey(glyph);
	}

	#endregion

	#region One source: the string tables

	/// The icon for a label in the current language: each key's localized
	/// text maps to its glyph. The map is rebuilt when the language changes.
	static string? _byTextLanguage;
	static Dictionary<string, string>? _byText;

	public static string? ForText(string text)
	{
		// Rebuilt whenever the cache is null or the language differs from the one it was built
		// for.
		if (_byText is null || _byTextLanguage != Localization.Loc.Language)
		{
			var map = new Dictionary<string, string>(StringComparer.Ordinal);
			foreach (var (key, keyGlyph) in ByKey)
			{
				var value = Localization.Loc.Get(key);
				if (!string.IsNullOrEmpty(value))
				{
					// Texts are trimmed and compared ordinally, so case must match. When two keys
					// translate to the same text, TryAdd keeps the one enumerated first. Empty
					// translations never enter the map.
					map.TryAdd(value.Trim(), keyGlyph);
				}
			}
			_byText = map;
			_byTextLanguage = Localization.Loc.Language;
		}
		// text must not be null. It is trimmed the same way as the stored texts.
		return _byText.TryGetValue(text.Trim(), out var glyph) ? glyph : null;
	}

	#region Menus

	/// Whether the text names one of the terminal's periods: M1, H1, D1,
	/// W1, MN1.
	static readonly System.Text.RegularExpressions.Regex Period =
		new("^(M|H|D|W|MN)[0-9]*$", System.Text.RegularExpressions.RegexOptions.Compiled);

	/// The icon a menu's own label names: the string tables first, then
	/// periods, numbers, the terminal's symbol icons when a source is set,
	/// and a leading known label. null: nothing known.
	public static object? ForMenuText(string text)
	{
		// The string tables come first, so a label whose translation is known takes the table's
		// glyph even if it also looks like a period or a number.
		if (ForText(text) is { } glyph)
		{
			return glyph;
		}

		var trimmed = text.Trim();

		// Timeframes wear their own face, whichever menu names them.
		if (Period.IsMatch(trimmed))
		{
			// The pattern is case-sensitive and the digits are optional. "M15", "MN1" and a bare
			// "H" or "MN" match; "m5" and "H1x" do not.
			return "\xE823";
		}

		// Numbers are values, not commands: rate intervals, lot counts,
		// retry waits, thicknesses. They share one neutral mark; the
		// culture is invariant.
		if (decimal.TryParse(trimmed, System.Globalization.NumberStyles.Number,
			System.Globalization.CultureInfo.InvariantCulture, out _))
		{
			// NumberStyles.Number allows a sign, surrounding spaces, a decimal point and thousands
			// separators. So "-0.5" and "1,000" match, and "1,5" is read as 15 rather than
			// rejected.
			return "\xE81E";
		}

		// Indicators and other terminal symbols resolve through the
		// terminal's own source.
		if (SymbolIcon?.Invoke(trimmed) is { } shown)
		{
			// A null SymbolIcon or a null result falls through to the prefix match.
			return shown;
		}

		// A label wrapped in extra text ("Clear All (3)"); the longest
		// leading key wins, so 'Clear All' beats 'Clear'.
		ForText(string.Empty);
		var embedded = _byText!
			.Where(p => p.Key.Length >= 3 && trimmed.StartsWith(p.Key, StringComparison.Ordinal))
			.OrderByDescending(p => p.Key.Length)
			.FirstOrDefault();
		// With no match, FirstOrDefault yields a default pair whose Key is null.
		return embedded.Key is not null ? embedded.Value : null;
	}

	/// The element for a glyph: a path for the app's own "ico:" shapes, the
	/// icon font's character otherwise. Back and next swap in Arabic.
	public static FrameworkElement Make(string glyph, double size = 14)
	{
		// Only these two font glyphs are mirrored. "ico:" shapes and every other glyph keep their
		// direction.
		if (Localization.Loc.IsArabic && glyph is "\xE72B" or "\xE72A")
		{
			glyph = glyph == "\xE72B" ? "\xE72A" : "\xE72B";
		}
		if (glyph.StartsWith("ico:", StringComparison.Ordinal))
		{
			// The size argument applies only to font glyphs; a shape is always 16 by 16. A missing
			// "Ico.<name>" resource leaves Data null and the path draws nothing.
			var path = new Path
			{
				Width = 16, Height = 16,
				Data = Application.Current.TryFindResource("Ico." + glyph.Substring(4)) as Geometry,
			};
			path.SetResourceReference(FrameworkElement.StyleProperty, "Ico");
			return path;
		}
		// LeftToRight keeps the glyph from being mirrored inside right-to-left layouts.
		var text = new TextBlock
		{
			Text = glyph, FontSize = size, VerticalAlignment = VerticalAlignment.Center,
			FlowDirection = FlowDirection.LeftToRight,
		};
		// A resource reference, so the icon font follows later resource changes.
		text.SetResourceReference(TextBlock.FontFamilyProperty, "IconFont");
		return text;
	}

	/// A menu item with the icon its glyph, or else its header, names.
	public static MenuItem Item(string header, string? glyph = null)
	{
		var item = new MenuItem { Header = header };
		// An explicit glyph is used as given, without a lookup.
		object? shown = glyph ?? ForMenuText(header);
		if (shown is string symbol)
		{
			item.Icon = MenuIcon(symbol);
		}
		else if (shown is ImageSource image)
		{
			item.Icon = new System.Windows.Controls.Image { Source = image,
				Width = 16, Height = 16, Stretch = Stretch.Uniform };
		}
		return item;
	}

	/// A menu item that runs the action when clicked.
	public static MenuItem Item(string header, string? glyph, Action action, string? gesture = null, bool isChecked = false)
	{
		var item = Item(header, glyph);
		// A null gesture clears any gesture text.
		item.InputGestureText = gesture ?? string.Empty;
		item.IsChecked = isChecked;
		item.Click += (_, _) => action();
		return item;
	}

	/// The radio mark of an option, in the accent colour when chosen.
	public static FrameworkElement ValueMark(bool chosen)
	{
		var mark = Make(chosen ? "\xEA3B" : "\xEA3A", 10);
		mark.SetResourceReference(Control.ForegroundProperty, chosen ? "AccentBrush" : "FaintBrush");
		if (mark is TextBlock text)
		{
			text.SetResourceReference(TextBlock.ForegroundProperty, chosen ? "AccentBrush" : "FaintBrush");
			text.HorizontalAlignment = HorizontalAlignment.Center;
		}
		return mark;
	}

	/// A menu item for one of several values, marked when it is the chosen one.
	public static MenuItem ValueItem(string header, bool chosen, Action action)
	{
		var item = new MenuItem { Header = header, IsChecked = chosen, Icon = ValueMark(chosen) };
		// Opts the item out of the auto-icon handler.
		SetGlyph(item, "none");
		item.Click += (_, _) => action();
		return item;
	}

	/// A bold menu row that titles a group and cannot be clicked.
	public static MenuItem Heading(string header, string glyph)
	{
		var item = Item(header, glyph);
		// Neither clickable nor reachable by keyboard.
		item.IsHitTestVisible = false;
		item.Focusable = false;
		item.FontWeight = FontWeights.SemiBold;
		return item;
	}

	/// The icon element for a menu item's glyph, in the menu's text colour.
	public static FrameworkElement MenuIcon(string glyph)
	{
		var shown = Make(glyph, 14);
		// Foreground colours a font glyph; a shape needs the stroke set below.
		shown.SetResourceReference(Control.ForegroundProperty, "TextBrush");
		if (shown is Path path)
		{
			// The custom icons are stroked outlines; they take the menu's
			// own text colour too.
			path.SetResourceReference(Shape.StrokeProperty, "TextBrush");
		}
		return shown;
	}
	#endregion

	#endregion

	static void OnButtonLoaded(object sender, RoutedEventArgs e)
	{
		// Buttons inside another control's template (TemplatedParent set) and buttons choosing
		// their face by selector are left alone.
		if (sender is not ButtonBase button || button.TemplatedParent is not null
			|| button.ContentTemplateSelector is not null)
		{
			return;
		}
		// Faces of this class count as unset, so a later load can redo them. Any other template is
		// left alone.
		if (button.ContentTemplate is not null
			&& button.ContentTemplate != IconTextTemplate && button.ContentTemplate != CheckTemplate)
		{
			// An app's template owns the face.
			return;
		}
		// Both checks are ordinal, so "Icons" must appear with that casing.
		if (GetGlyph(button) is "none"
			|| (button.FontFamily?.Source ?? "").Contains("Icons", StringComparison.Ordinal))
		{
			// Opted out, or the button already draws with an icon font.
			return;
		}
		// A label bound to retranslated text is watched and redone; a
		// plain label is done once.
		if (!(bool)button.GetValue(WatchedProperty)
			&& BindingOperations.IsDataBound(button, ContentControl.ContentProperty))
		{
			button.SetValue(WatchedProperty, true);
			ContentDescriptor.AddValueChanged(button, OnContentChanged);
			button.Unloaded -= OnButtonUnloaded;
			button.Unloaded += OnButtonUnloaded;
		}
		// Runs on every load, so plain content changed while unloaded is picked up on the next
		// load.
		Apply(button);
	}

	static void OnContentChanged(object? sender, EventArgs e)
	{
		if (sender is ButtonBase button)
		{
			Apply(button);
		}
	}

	static void OnButtonUnloaded(object sender, RoutedEventArgs e)
	{
		if (sender is ButtonBase button)
		{
			ContentDescriptor.RemoveValueChanged(button, OnContentChanged);
			button.SetValue(WatchedProperty, false);
		}
	}

	/// Whether the button shows an icon: content that is not text, the
	/// IconText face, a glyph as its label, or an icon font.
	public static bool HasIcon(ButtonBase button)
	{
		// Non-text content, the two faces of this class and glyph labels all count as icons.
		// Otherwise only the font decides: "Save" in a family whose name contains "Icons" or
		// "Symbol" counts, and in any other family it does not.
		if (button.Content is string text && button.ContentTemplate != IconTextTemplate
			&& button.ContentTemplate != CheckTemplate && !IsGlyph(text))
		{
			var family = button.FontFamily?.Source;
			return family is not null
				&& (family.Contains("Icons", StringComparison.Ordinal) || family.Contains("Symbol", StringComparison.Ordinal));
		}
		return true;
	}

	/// Whether the whole label text is itself one or two glyphs: the private
	/// use block the icon fonts draw, or the arrows and symbols blocks.
	public static bool IsGlyph(string text)
	{
		// Each of the one or two UTF-16 units must lie in U+E000–U+F8FF or U+2190–U+27BF. A
		// character outside the basic plane uses two surrogate units outside both ranges, so it
		// never counts.
		return text.Length is 1 or 2 && text.All(c => c is >= '\xE000' and <= '\xF8FF' or >= '\x2190' and <= '\x27BF');
	}

	/// Whether the tab's header shows an icon: a header that is not plain
	/// text, or one given the tab face.
	public static bool HasIcon(TabItem tab) => tab.Header is not string || tab.HeaderTemplate == TabTemplate;

	static void OnTabLoaded(object sender, RoutedEventArgs e)
	{
		// Once TabTemplate is set, HeaderTemplate is no longer null, so later loads skip the tab
		// and its icon is not recomputed.
		if (sender is TabItem tab && tab.Header is string label && !string.IsNullOrWhiteSpace(label)
			&& tab.HeaderTemplate is null && GetGlyph(tab) is not "none")
		{
			// An explicit Glyph wins over the lookup, as it does for buttons.
			var glyph = GetGlyph(tab) ?? ForText(label);
			if (glyph is not null)
			{
				tab.SetValue(ShownProperty, glyph);
				tab.HeaderTemplate = TabTemplate;
			}
			else
			{
				NoteMissing(label);
			}
		}
	}

	/// Records a label no icon was found for.
	public static void NoteMissing(string text) { lock (Missing) Missing.Add(text); }

	static void Apply(ButtonBase button)
	{
		if (button.Content is not string content || string.IsNullOrWhiteSpace(content))
		{
			return;
		}
		var glyph = GetGlyph(button) ?? IconKit.ForText(content);
		if (glyph is null)
		{
			lock (Missing) Missing.Add(content);
			return;
		}
		// Written to Shown, not Glyph, so a retranslated label is looked up again instead of
		// keeping its earlier result as an override.
		button.SetValue(ShownProperty, glyph);
		// CheckBox and RadioButton both derive from ToggleButton, the owner type CheckTemplate's
		// binding searches for.
		button.ContentTemplate = button is CheckBox or RadioButton ? CheckTemplate : IconTextTemplate;
	}


	/// A submenu item without an icon gets one: the value mark, its own
	/// glyph, or the one its header names. A header nothing is known for is
	/// noted as missing.
	static void OnMenuItemLoaded(object sender, RoutedEventArgs e)
	{
		// Items on the menu bar itself never get icons.
		if (sender is not MenuItem item || item.Icon is not null
			|| item.Role is MenuItemRole.TopLevelItem or MenuItemRole.TopLevelHeader)
		{
			return;
		}
		var glyph = GetGlyph(item);
		// The mark reflects IsChecked at load time only. With Icon now set, later loads return
		// early.
		if (glyph == "value")
		{
			// The option's own mark, in the accent when it is the item's
			// current value.
			item.Icon = ValueMark(item.IsChecked);
			SetGlyph(item, "none");
			return;
		}
		// A "none" item or a non-text header is skipped without being noted as missing.
		if (glyph is not "none" && item.Header is string header && !string.IsNullOrWhiteSpace(header))
		{
			object? shown = glyph ?? IconKit.ForMenuText(header);
			if (shown is string symbol)
			{
				item.Icon = MenuIcon(symbol);
				return;
			}
			if (shown is ImageSource image)
			{
				item.Icon = new System.Windows.Controls.Image { Source = image,
					Width = 16, Height = 16, Stretch = Stretch.Uniform };
				return;
			}
			IconKit.NoteMissing(header);
		}
	}

	#endregion

	#region Templates

	/// The icon face: the glyph of the nearest owner control, then the text.
	/// With wrap, the icon docks left and the text wraps beside it.
	static DataTemplate BuildTemplate(Type owner, bool wrap = false)
	{
		// BuildTemplate reads ShownProperty, so that field must stay declared above the three
		// template fields. Static fields initialize in text order, and a template built first
		// would find it still unset.
		var root = new FrameworkElementFactory(wrap ? typeof(DockPanel) : typeof(StackPanel));
		if (!wrap)
		{
			root.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
		}
		var icon = new FrameworkElementFactory(typeof(ContentPresenter));
		// FindAncestor at level 1 finds the nearest owner-typed control above the presenter, the
		// one whose Shown value is read.
		icon.SetBinding(ContentPresenter.ContentProperty, new Binding
		{
			RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, owner, 1),
			Path = new PropertyPath(ShownProperty),
			Converter = GlyphToElement.Instance,
		});
		icon.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 6, 0));
		icon.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
		root.AppendChild(icon);
		var text = new FrameworkElementFactory(typeof(TextBlock));
		// A path-less binding shows the data context, which is the label text itself.
		text.SetBinding(TextBlock.TextProperty, new Binding());
		text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
		if (wrap)
		{
			icon.SetValue(DockPanel.DockProperty, Dock.Left);
			text.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
		}
		root.AppendChild(text);
		var template = new DataTemplate { VisualTree = root };
		// Sealed, so one template instance can be shared by every control.
		template.Seal();
		return template;
	}

	sealed class GlyphToElement : IValueConverter
	{
		public static readonly GlyphToElement Instance = new();

		public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// No glyph, or one switched off, shows no icon.
			return value is string glyph && glyph != "none" ? Make(glyph) : null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The binding is one-way; nothing converts back.
			throw new NotSupportedException();
		}
	}

	// The glyph a control's face shows.
	static readonly DependencyProperty ShownProperty =
		DependencyProperty.RegisterAttached("Shown", typeof(string), typeof(IconKit), new PropertyMetadata(null));
	/// Set once a bound label is watched, so it is hooked only once.
	static readonly DependencyProperty WatchedProperty =
		DependencyProperty.RegisterAttached("Watched", typeof(bool), typeof(IconKit), new PropertyMetadata(false));
	/// <summary>
	/// Lets a button's Content changes be watched from outside the control.
	/// </summary>
	static readonly DependencyPropertyDescriptor ContentDescriptor =
		DependencyPropertyDescriptor.FromProperty(ContentControl.ContentProperty, typeof(ButtonBase))!;

	/// A plain button's face.
	static readonly DataTemplate IconTextTemplate = BuildTemplate(typeof(ButtonBase));
	/// The check box and radio button face: the text wraps beside the icon.
	static readonly DataTemplate CheckTemplate = BuildTemplate(typeof(ToggleButton), wrap: true);
	/// The tab item's header face.
	static readonly DataTemplate TabTemplate = BuildTemplate(typeof(TabItem));

	#endregion
}
