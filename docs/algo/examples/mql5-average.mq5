//+------------------------------------------------------------------+
//| A simple moving average of the price it is applied to.           |
//+------------------------------------------------------------------+
#property indicator_chart_window
#property indicator_buffers 1
#property indicator_plots   1
#property indicator_type1   DRAW_LINE
#property indicator_color1  clrOrange
#property indicator_width1  2
#property indicator_label1  "SMA"
#include <MovingAverages.mqh>

input int InpPeriod = 20; // Period

double AverageBuffer[];

int OnInit()
{
   SetIndexBuffer(0, AverageBuffer, INDICATOR_DATA);
   PlotIndexSetInteger(0, PLOT_DRAW_BEGIN, InpPeriod - 1);
   IndicatorSetString(INDICATOR_SHORTNAME, "SMA(" + InpPeriod + ")");
   return(INIT_SUCCEEDED);
}

int OnCalculate(const int rates_total, const int prev_calculated, const int begin, const double &price[])
{
   if (rates_total < InpPeriod) return(0);
   int first = prev_calculated == 0 ? InpPeriod - 1 : prev_calculated - 1;
   for (int i = first; i < rates_total; i++)
      AverageBuffer[i] = SimpleMA(i, InpPeriod, price);
   return(rates_total);
}
