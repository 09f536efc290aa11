/*
 * Switches the profile screen between a default view and a profile view by swapping the background
 * sprite, logo visibility, kart placement, shadow and rotation permission, and shows one character
 * model at a time; runs in edit mode as well as play mode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ProfileCarCustomization : MonoBehaviour
{
	/// <summary>
	/// Activates only the entry whose index equals character; an out-of-range index leaves every
	/// entry deactivated.
	/// </summary>
	public void SetCharacter(int character)
	{
		for (int i = 0; i < this.characters_list.Count; i++)
		{
			if (i != character)
			{
				this.characters_list[i].SetActive(false);
			}
			else
			{
				this.characters_list[i].SetActive(true);
			}
		}
	}

	/// <summary>
	/// True uses backgrounds_list[0] and the default transform with rotation locked; false uses
	/// backgrounds_list[1] and the profile transform with rotation allowed, so backgrounds_list
	/// needs at least two sprites and profile_kart must carry a ProfileCarRotation.
	/// </summary>
	public void ChangeCarPosition(bool def_pos)
	{
		if (def_pos)
		{
			this.background_image.sprite = this.backgrounds_list[0];
			this.logo.enabled = true;
			this.profile_kart.transform.position = this.default_pos.position;
			this.profile_kart.transform.rotation = this.default_pos.rotation;
			this.profile_kart_shadow.SetActive(false);
			this.profile_kart.GetComponent<ProfileCarRotation>().can_rotate = false;
			return;
		}
		this.background_image.sprite = this.backgrounds_list[1];
		this.logo.enabled = false;
		this.profile_kart.transform.position = this.profile_pos.position;
		this.profile_kart.transform.rotation = this.profile_pos.rotation;
		this.profile_kart_shadow.SetActive(true);
		this.profile_kart.GetComponent<ProfileCarRotation>().can_rotate = true;
	}

	public GameObject profile_kart;

	public GameObject profile_kart_shadow;

	[Space(5f)]
	[Header("Camera Configuration")]
	public Transform look_point;

	public Transform default_pos;

	public Transform profile_pos;

	public Image background_image;

	public Image logo;

	[Space(5f)]
	[Header("Characters Configuration")]
	public List<GameObject> characters_list;

	public List<Sprite> backgrounds_list = new List<Sprite>();

	[Header("Car Skin Configuration")]
	[Space(5f)]
	public MeshRenderer car_body;

	[Header("Car Wheels Configuration")]
	[Space(5f)]
	public List<MeshRenderer> car_wheels = new List<MeshRenderer>();
}
