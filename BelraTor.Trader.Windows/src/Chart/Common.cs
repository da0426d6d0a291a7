using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BelraTor.Trader.Core.Charts;

namespace BelraTor.Trader.Windows.Chart;

// Coordinate mapping shared between bar charts.
public sealed class ChartMapper
	{
	public int Count { get => Series.Count; }

	public required BarSeries Series { get; init; }

	public required double PlotWidth { get; init; }

	public required double Spacing { get; init; }

	public required double Offset { get; init; }

	// The right edge leaves some empty space instead of clipping the newest bar.
	public double Shift { get; init; } = 4;

	public required double MainTop { get; init; }

	public required double MainHeight { get; init; }

	public double MinP { get; set; }

	public double MaxP { get; set; }

	/// <summary>
	/// Offset scrolls back by bars, Shift leaves empty bars on the right, and Spacing / 2 centres
	/// the bar. With PlotWidth 1000, Spacing 10, Offset 0 and Shift 4, the last bar sits at 1000 -
	/// 40 - 5 = 955.
	/// </summary>
	public double X( double index ) => PlotWidth - Spacing * ( Count - 1 - index - Offset + Shift ) - Spacing / 2;

	/// <summary>
	/// Inverse of X, so IndexAt( X( i ) ) gives back i.
	/// </summary>
	public double IndexAt( double x ) => Count - 1 - Offset + Shift - ( PlotWidth - Spacing / 2 - x ) / Spacing;

	/// <summary>
	/// Higher prices get smaller Y: MaxP lands on MainTop and MinP on MainTop + MainHeight.
	/// </summary>
	public double Y( double points ) => MainTop + ( MaxP - points ) / ( MaxP - MinP ) * MainHeight;

	public long PriceAt( double y ) => ( long ) Math.Round( MaxP - ( y - MainTop ) / MainHeight * ( MaxP - MinP ) );

	// The X of time snaps to the candle that contains it. Outside of the data it is extrapolated.
	public double XOfTime( long time )
		{
		if ( Count == 0 )
			return 0;

		int period = Series.Timeframe.Seconds;

		long start = Series[ 0 ].Time, end = Series[ Count - 1 ].Time;

		// Past the loaded bars, time advances one bar per period.
		if ( time > end )
			return X( Count - 1 + ( double ) ( time - end ) / period );

		if ( time < start )
			return X( - ( ( double ) ( start - time ) / period ) );

		return X( Series.IndexOf( Series.Timeframe.BarStart( time ) ) );
		}

	// The X of time slides inside a candle in proportion to the elapsed time within it.
	public double XOfTimeExact( long time )
		{
		if ( Count == 0 || time > Series[ Count - 1 ].Time || time < Series[ 0 ].Time )
			return XOfTime( time );

		int index = Series.IndexOf( Series.Timeframe.BarStart( time ) );

		// Fraction within the period, so as to keep the line inside the candle
		double fraction = Math.Clamp( ( double ) ( time - Series[ index ].Time ) / Series.Timeframe.Seconds, 0, 0.999 );

		return X( index + fraction );
		}

	// Time under an X coordinate. Can be between candles and extrapolated outside the data.
	public long TimeAtExact( double x )
		{
		if ( Count == 0 )
			return 0;

		double index = IndexAt( x );

		int period = Series.Timeframe.Seconds;

		if ( index >= Count - 1 )
			return Series[ Count - 1 ].Time + ( long ) Math.Round( ( index - ( Count - 1 ) ) * period );

		if ( index < 0 )
			return Series[ 0 ].Time + ( long ) Math.Round( index * period );

		int i = ( int ) Math.Floor( index );

		return Series[ i ].Time + ( long ) Math.Round( ( index - i ) * period );
		}

	// Time under an X coordinate. Snaps to the nearest candle and extrapolated outside of the data.
	public long TimeAt( double x )
		{
		if ( Count == 0 )
			return 0;

		// Rounding first keeps extrapolated times a whole number of periods from the end bars.
		double index = Math.Round( IndexAt( x ) );

		int period = Series.Timeframe.Seconds;

		if ( index > Count - 1 )
			return Series[ Count - 1 ].Time + ( long ) ( index - ( Count - 1 ) ) * period;

		if ( index < 0 )
			return Series[ 0 ].Time + ( long ) index * period;

		return Series[ ( int ) index ].Time;
		}
	}

// Color parsing and formatting helpers for charts.
public static class ChartColors
	{
	public static Color Parse( string hex ) => ( Color ) ColorConverter.ConvertFromString( hex );

	// Parses a #RRGGBB or #AARRGGBB hex color. Returns null if it is invalid.
	public static Color? TryParse( string hex )
		{
		// && binds tighter than ||, so the length test fails only when it is neither 7 nor 9.
		if ( string.IsNullOrWhiteSpace( hex ) || hex[ 0 ] != '#' || hex.Length != 7 && hex.Length != 9 || !hex.Skip( 1 ).All( Uri.IsHexDigit ) )
			return null;

		return Parse( hex );
		}

	/// <summary>
	/// Alpha is left out, so #AARRGGBB comes back as #RRGGBB.
	/// </summary>
	public static string Hex( Color color ) => $"#{color.R:X2}{color.G:X2}{color.B:X2}";

	public static Rect Rect( double left, double top, double right, double bottom ) => new( new Point( left, top ), new Point( right, bottom ) );

	public static Color WithAlpha( this Color color, byte alpha ) => Color.FromArgb( alpha, color.R, color.G, color.B );
	}
