/*
 * Draws an animal on the floor from its locomotor data: position is scaled to world units, height
 * and up-normal come from the floor layer, and rotation eases toward the direction of travel.
 * OnCreation snaps it into place; CustomUpdate moves it only when the base update returns true.
 */
using UnityEngine;

public class AnimalRender: EntityRender {
    private Animal animal;

	private Vector3 targetUp;
	private Vector3 currentPos;
	private Vector3 lastPos;

	public override void OnCreation(Entity entity) {
		base.OnCreation (entity);

		animal = entity as Animal;

		// Only a view with no stored position yet gets a random yaw and scale.
		if (lastPos == Vector3.zero)
		{
			transform.rotation = Quaternion.Euler (new Vector3 (0, Random.Range(0f,360f), 0));
			transform.localScale = Vector3.one * Random.Range (0.7f, 1.1f);
		}

		targetUp = Vector3.up;
		SetInstant ();
	}

	private void SetInstant () {
		// A pos2.x of 25000 becomes x = 2.5.
		currentPos.x = animal.locomotorData.pos2.x * 0.0001f;
		currentPos.z = animal.locomotorData.pos2.y * 0.0001f;
		UpdateHeight ();

		transform.rotation = Quaternion.LookRotation (transform.forward, targetUp);
		lastPos = transform.position = currentPos;
	}
	
    protected virtual void UpdateHeight () {
		currentPos.y = FloorRender.GetLayerHeight(currentPos, animal.locomotorData.currentLayer);
		targetUp = FloorRender.GetLayerNormal(currentPos, animal.locomotorData.currentLayer);
	}

    public override bool CustomUpdate() {
		if (base.CustomUpdate()) {
			currentPos.x = animal.locomotorData.pos2.x * 0.0001f;
			currentPos.z = animal.locomotorData.pos2.y * 0.0001f;
			UpdateHeight ();

			Quaternion old = transform.rotation;
			Vector3 diff = -(lastPos - currentPos);
			diff.y = 0;
			diff.Normalize ();
			if (diff == Vector3.zero)
			    diff = base.transform.forward;
			transform.rotation = Quaternion.LookRotation (diff, targetUp);
			// The blend weight is 9 × deltaTime, which is about 0.3 per frame at 30 fps.
			transform.rotation = Quaternion.Slerp (old, this.transform.rotation, 0.3f * Time.deltaTime * 30);

			lastPos = transform.position;
			transform.position = currentPos;

			return true;
		}

		return false;
	}
}
