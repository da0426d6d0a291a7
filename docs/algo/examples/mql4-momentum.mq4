//+------------------------------------------------------------------+
//| Momentum: the close as a percentage of the close MomPeriod bars   |
//| before it, in a pane of its own.                                  |
//+------------------------------------------------------------------+
#property indicator_separate_window
#property indicator_buffers 1
#property indicator_color1 DodgerBlue
#property indicator_level1 100

extern int MomPeriod = 14; // Period

double MomBuffer[];

int init()
{
   SetIndexStyle(0, DRAW_LINE);
   SetIndexBuffer(0, MomBuffer);
   SetIndexLabel(0, "Momentum");
   SetIndexDrawBegin(0, MomPeriod);
   IndicatorShortName("Momentum(" + MomPeriod + ")");
   return(0);
}

int start()
{
   int i, counted_bars = IndicatorCounted();
   if (Bars <= MomPeriod) return(0);
   i = Bars - MomPeriod - 1;
   if (counted_bars >= MomPeriod) i = Bars - counted_bars - 1;
   while (i >= 0)
   {
      MomBuffer[i] = Close[i] * 100 / Close[i + MomPeriod];
      i--;
   }
   return(0);
}
