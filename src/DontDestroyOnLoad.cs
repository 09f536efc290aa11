/*
 * Keeps this object alive across scene loads once Start runs.
 */
using System;
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour
{
	private void Start()
	{
		UnityEngine.Object.DontDestroyOnLoad(this);
	}
}
