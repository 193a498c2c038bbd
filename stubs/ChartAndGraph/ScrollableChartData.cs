// Stand-in for the Chart And Graph asset's scrollable chart data (nothing is drawn): the vertical view and batching.
using System;

namespace ChartAndGraph
{
	[Serializable]
	public class ScrollableChartData
	{
		public bool AutomaticVerticallView = true;
		public double VerticalViewOrigin;
		public double VerticalViewSize = 1.0;

		int batchDepth;

		// Changes between StartBatch and EndBatch are shown together; the stand-in shows nothing.
		public void StartBatch()
		{
			batchDepth++;
		}

		public void EndBatch()
		{
			if (batchDepth > 0)
			{
				batchDepth--;
			}
		}
	}
}
