/*
 * Lists an entity's timestamps as pooled rows and lets a user add one. Draw rebuilds all rows from
 * timestampData.actionTimestampDict and reruns whenever timestampData raises an add or remove
 * event. Refresh only updates each row's elapsed time. The add button records a
 * DebugAddTimestampUserCommand instead of changing the data directly.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

public class EntityDebugTimestampsUI : EntitySubInfoUI {

	public Transform content;
	public Dropdown addItemDrp;
	public TMP_InputField timeIpt;


	Entity entity;

	List<EntityDebugTimestampsRowUI> rows = new List<EntityDebugTimestampsRowUI>();



	public void Init(Entity entity) {

		this.entity = entity;

		this.Draw ();

		// entity is set before activation because activating the object runs OnEnable, which
		// subscribes to entity.timestampData.
		this.gameObject.SetActive (true);
	}

    /// <summary>
    /// Requires entity and its timestampData to be non-null whenever the object is enabled.
    /// </summary>
    void OnEnable() {
		this.entity.timestampData.onTimestampAdded += TimestampData_onTimestampAdded;
		this.entity.timestampData.onTimestampRemoved += TimestampData_onTimestampRemoved;
    }

	void OnDisable() {
		this.entity.timestampData.onTimestampAdded -= TimestampData_onTimestampAdded;
		this.entity.timestampData.onTimestampRemoved -= TimestampData_onTimestampRemoved;
	}

	void TimestampData_onTimestampAdded (TimestampAction arg1, int arg2)
	{
		this.Draw ();
	}

	void TimestampData_onTimestampRemoved (TimestampAction obj)
	{
		this.Draw ();
	}

	void Clear() {
		// Resets the pooled rows of this type before the list is emptied, so Draw starts from no
		// rows.
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityDebugTimestampsRowUI> ();
		this.rows.Clear ();
	}

	void Draw() {

		this.Clear ();

		foreach (KeyValuePair<int, int> keyVal in this.entity.timestampData.actionTimestampDict) {

			var row = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityDebugTimestampsRowUI> ();
			// Dictionary keys are stored as ints and cast back to TimestampAction here.
			row.Init (this.entity, (TimestampAction)keyVal.Key, keyVal.Value);
			row.Activate (this.content, true);
			this.rows.Add (row);
		}
	}

	public override void Refresh() {

		int c = this.rows.Count;
		while (c-- > 0) {
			this.rows [c].Refresh ();
		}
	}

	public override void Close() {
		// Rows are cleared first, and the entity reference is dropped only after base.Close.
		this.Clear ();
		base.Close ();
		this.entity = null;
	}

	public void ClickAddTimestamp() {

		if (this.entity.timestampData == null) {
			this.entity.CreateTimestampData ();
		}

		int time = 0;
		// Unparsable or non-positive input becomes 1; for example, "abc" or "-5" give 1, while
		// "30" gives 30.
		int.TryParse (this.timeIpt.text, out time);
		if (time < 1) {
			time = 1;
		}			

		// The dropdown index is cast straight to TimestampAction, so the option order must follow
		// the enum values.
		Game.instance.RecordUserCommand (new DebugAddTimestampUserCommand (this.entity as Building, (TimestampAction)this.addItemDrp.value, time), Player.me);
	}

}
