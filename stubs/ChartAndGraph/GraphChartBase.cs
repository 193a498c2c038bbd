// Stand-in for the Chart And Graph asset's graph chart (nothing is drawn): holds the data it would plot.
namespace ChartAndGraph
{
	public class GraphChartBase : UnityEngine.MonoBehaviour
	{
		[UnityEngine.SerializeField] GraphData data = new GraphData();

		public GraphData DataSource
		{
			get { return data; }
		}
	}
}
