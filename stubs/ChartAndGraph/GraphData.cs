// Stand-in for the Chart And Graph asset's graph data (nothing is drawn): named categories of points.
using System;
using System.Collections.Generic;

namespace ChartAndGraph
{
	[Serializable]
	public class GraphData : ScrollableChartData
	{
		[Serializable]
		public class CategoryData
		{
			public string Name;
			public double MaxY;
			public double MinY;
			public List<DoubleVector3> Data = new List<DoubleVector3>();
		}

		[Serializable]
		public struct DoubleVector3
		{
			public double x;
			public double y;
			public double z;

			public DoubleVector3(double x, double y, double z)
			{
				this.x = x;
				this.y = y;
				this.z = z;
			}
		}

		public List<CategoryData> categories = new List<CategoryData>();

		public CategoryData GetCategory(string category)
		{
			return categories.Find(c => c.Name == category);
		}

		public void ClearCategory(string category)
		{
			CategoryData data = GetCategory(category);
			if (data != null)
			{
				data.Data.Clear();
			}
		}

		// A point of pointSize < 0 takes the category's own size.
		public void AddPointToCategory(string category, double x, double y, double pointSize = -1.0)
		{
			CategoryData data = GetCategory(category);
			if (data == null)
			{
				data = new CategoryData { Name = category };
				categories.Add(data);
			}
			data.Data.Add(new DoubleVector3(x, y, pointSize));
		}
	}
}
