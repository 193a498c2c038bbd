/*
 * Lists frontiers as pooled header rows under rowHolder and redraws them in full on open and after
 * archived frontiers load. DrawFrontiers shows server frontiers that have started and prepends an
 * update-required row when the server lists a newer frontier than the built-in one. It then adds
 * either a load-archive row or the archived frontiers.
 */
using System.Collections;
using UnityEngine;

public class FrontiersWindow : ProjectRomeWindow {

	[Header("Rows")]
	public Transform rowHolder;

	private void ClearFrontiers() {
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<FrontiersWindowFrontierHeaderRowUI>();
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<FrontiersWindowLoadArchiveRowUI>();
	}

	private void DrawFrontiers() {
		ClearFrontiers();
		// The built-in frontier is marked as seen each time the list is drawn.
		string builtInFrontierId = CoreManager.instance.GetLatestActiveFrontierId();
		ProjectRomeUser.me.RegisterSeenFrontier(builtInFrontierId);
		bool firstRow = true;
		foreach (CoreManager.ServerFrontier serverFrontier in CoreManager.instance.GetFrontiers()) {
			// Only the first listed server frontier is compared with the built-in one; if it
			// differs and starts later, an update-required row goes on top.
			if (firstRow) {
				firstRow = false;
				if (serverFrontier.id != builtInFrontierId && serverFrontier.id.ToFrontierStartDateTime() > builtInFrontierId.ToFrontierStartDateTime()) {
					FrontiersWindowFrontierHeaderRowUI firstRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<FrontiersWindowFrontierHeaderRowUI>();
					firstRowUI.InitUpdateRequired(builtInFrontierId, CoreManager.instance.GetLatestActiveFrontierVersion());
					firstRowUI.Activate(rowHolder, true);
				}
			}
			System.DateTime now = System.DateTime.UtcNow;
			System.DateTime frontierDateTime = serverFrontier.id.ToFrontierStartDateTime();
			// Month-level filter on UTC time: a frontier starting this month or earlier is listed
			// and one starting next month is hidden, whatever the day.
			if (frontierDateTime.Year < now.Year || (frontierDateTime.Year == now.Year && frontierDateTime.Month <= now.Month)) {
				FrontiersWindowFrontierHeaderRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<FrontiersWindowFrontierHeaderRowUI>();
				rowUI.Init(serverFrontier);
				rowUI.Activate(rowHolder, true);
			}
		}

		// An empty archive list shows the load row instead; loading then redraws, so the archived
		// frontiers replace that row.
		if (CoreManager.instance.GetArchivedFrontiers().Count == 0) {
			FrontiersWindowLoadArchiveRowUI loadRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<FrontiersWindowLoadArchiveRowUI>();
			loadRowUI.onClickLoad += ArchiveRowUIOnonClickLoad;
			loadRowUI.Init();
			loadRowUI.Activate(rowHolder, true);
		} else {
			foreach (CoreManager.ServerFrontier serverFrontier in CoreManager.instance.GetArchivedFrontiers()) {
				System.DateTime now = System.DateTime.UtcNow;
				System.DateTime frontierDateTime = serverFrontier.id.ToFrontierStartDateTime();
				if (frontierDateTime.Year < now.Year || (frontierDateTime.Year == now.Year && frontierDateTime.Month <= now.Month)) {
					FrontiersWindowFrontierHeaderRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<FrontiersWindowFrontierHeaderRowUI>();
					rowUI.Init(serverFrontier);
					rowUI.Activate(rowHolder, true);
				}
			}
		}
	}

	/// <summary>
	/// DrawFrontiers clears all pooled rows first, so the redraw does not duplicate rows.
	/// </summary>
	void ArchiveRowUIOnonClickLoad() {
		CoreManager.instance.LoadArchivedFrontiers();
		DrawFrontiers();
	}

	public override void FinaliseDestroy() {
		ClearFrontiers();
		base.FinaliseDestroy();
	}

	protected override IEnumerator ProcessOpen(MiroRix.UI.WindowParams parameters) {
		DrawFrontiers();
		return base.ProcessOpen(parameters);
	}

	protected override void OnRightClick() {
		DoBack();
	}
	
	void DoBack() {
		MiroRix.UI.WindowManager.instance.OpenWindow<MainMenuWindow>();
	}
	public void ClickBack() {
		DoBack();
	}
}
