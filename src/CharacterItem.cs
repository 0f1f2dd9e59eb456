/*
 * A character list entry that shows the display name, shows its lock while the user hasn't
 * unlocked that id, and centres itself on click.
 */
using UnityEngine;

public class CharacterItem : MonoBehaviour
{
	public BlockyObject blockyObject;
	public UILabel nameLabel;
	public GameObject lockGo;

	public void Init(BlockyObject obj)
	{
		UpdateBlockyObject(obj);
	}

	public void UpdateBlockyObject(BlockyObject obj)
	{
		blockyObject = obj;
		nameLabel.text = obj.blockyData.blockyDisplayName;
		lockGo.SetActive(!Singleton<UserManager>.Instance.HasUnlockBlockyId(obj.blockyData.blockyId));
	}

	public void OnClick()
	{
		UICenterOnChild centerOnChild = GetComponentInParent<UICenterOnChild>();
		if(centerOnChild != null)
		{
			centerOnChild.CenterOn(transform);
		}
	}
}
