/*
 * One pooled row in the timestamps panel. It shows a TimestampAction and how many game ticks have
 * passed since its stamp, and its remove button records a command to drop that action from the
 * entity.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EntityDebugTimestampsRowUI : AssetPoolItem {

	public TextMeshProUGUI titleLbl;
	public Text timeLbl;

	Entity entity;

	TimestampAction action;
	int timestamp;



	public void Init(Entity entity, TimestampAction action, int timestamp) {

		this.entity = entity;
		this.action = action;
		this.timestamp = timestamp;

		this.Refresh ();
	}

	public override void Deactivate() {
		// The entity reference is dropped before the row goes back to the pool.
		this.entity = null;
		base.Deactivate ();
	}

	public void Refresh() {

		this.titleLbl.text = this.action.ToString ();
		// Shows elapsed ticks; for example, gameTick 500 with timestamp 420 shows "80".
		this.timeLbl.text = (Game.instance.gameTick - this.timestamp).ToString();
	}

	public void ClickRemove() {
		Game.instance.RecordUserCommand (new DebugRemoveTimestampUserCommand (this.entity, this.action), Player.me);
	}

}
