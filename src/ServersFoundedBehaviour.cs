/*
 * Represents one discovered server entry; every entry subscribes to UIManager's shared
 * select_server delegate, so selecting any position reaches all entries, each toggling its
 * highlight and the matching one copying its address and port into the client fields.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ServersFoundedBehaviour : MonoBehaviour
{
	private void Start()
	{
		UIManager.instance.select_server += this.SelectServer;
		// The first entry selects itself on Start, preselecting server 0 for entries already
		// subscribed.
		if (this.pos == 0)
		{
			UIManager.instance.select_server(this.pos);
		}
	}

	private void OnDestroy()
	{
		UIManager.instance.select_server -= this.SelectServer;
	}

	public void SetDataValues(int server_pos, string[] data)
	{
		this.pos = server_pos;
		this.server_ip.text = data[0];
		// data holds address, name and port in that order; spaces in the name become underscores.
		this.server_name.text = data[1].Replace(' ', '_');
		this.server_port.text = data[2];
	}

	public void OnClickServer()
	{
		UIManager.instance.select_server(this.pos);
		AudioManager.instance.PlayButtonSound(0);
	}

	public void SelectServer(int server_pos)
	{
		if (server_pos == this.pos)
		{
			this.background_image.enabled = true;
			UIManager.instance.client_ip_text.text = this.server_ip.text;
			UIManager.instance.client_port_text.text = this.server_port.text;
			return;
		}
		this.background_image.enabled = false;
	}

	[HideInInspector]
	public int pos;

	public Text server_name;

	public Text server_ip;

	public Text server_port;

	public Image background_image;
}
