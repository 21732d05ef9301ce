/*
 * Shows the zone sprite and icon while editing and hides them in play, rebuilds a tile-aligned
 * rectangle from the object's options whenever they change, and, during play with active input,
 * flags the player not to save checkpoints while their position falls inside that rectangle.
 */
using UnityEngine;

public class NoCheckpointZoneScript : MonoBehaviour
{
	IOScript ioScript;
	ObjSettingsScript objSettings;

	SpriteRenderer zone;
	GameObject icon;

	Rect triggerRect;

	float width;
	float height;
	float xOffset;
	float yOffset;

	void enterEditMode()
	{
		icon.SetActive(true);
		zone.gameObject.SetActive(true);
	}

	void enterPlayMode()
	{
		icon.SetActive(false);
		zone.gameObject.SetActive(false);
	}

	void Start()
	{
		ioScript = GetComponent<IOScript>();
		objSettings = GetComponent<ObjSettingsScript>();

		zone = transform.Find("Zone").GetComponent<SpriteRenderer>();
		icon = transform.Find("Icon").gameObject;


		LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
		LvlBuilderScript.enterPlayMode.AddListener(enterPlayMode);
	}

	void OnDestroy()
	{
		LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
		LvlBuilderScript.enterPlayMode.RemoveListener(enterPlayMode);
	}

    void Update()
    {
		if(objSettings.optionsHaveBeenUpdated)
		{
			width = 1 + objSettings.GetOptionValue(4);
			height = 1 + objSettings.GetOptionValue(5);

			xOffset = -50 + objSettings.GetOptionValue(6);
			yOffset = -50 + objSettings.GetOptionValue(7);

			// Half a tile is subtracted so the rect's edges sit on tile edges; with option 6 at 50
			// and option 4 at 0, x spans -0.5 to 0.5 tiles.
			triggerRect.min = new Vector2(xOffset - 0.5f, yOffset - 0.5f) * LvlBuilderScript.tileSize;
			triggerRect.max = triggerRect.min + (new Vector2(width, height) * LvlBuilderScript.tileSize);

			zone.size = triggerRect.size;
			zone.transform.localPosition = new Vector3(triggerRect.center.x, triggerRect.center.y, -0.1f);
		}

		if(!LvlEditorScript.editMode)
		{
			if(ioScript.IsInputActive())
			{
				// The rect is in this object's local space, so the player is converted into it.
				Vector2 playerPos = transform.InverseTransformPoint(PlayerScript.instance.transform.position);

				if(triggerRect.Contains(playerPos))
				{
					// Only ever set to true here; nothing in this script clears it.
					PlayerScript.instance.dontSaveCheckpoint = true;
				}
			}
		}
    }
}
