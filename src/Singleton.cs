/*
 * Gives each subclass one shared instance, found in the scene on first access and cached.
 */
using System;
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
	public static T Instance
	{
		get
		{
			if (Singleton<T>._instance == null)
			{
				Singleton<T>._instance = UnityEngine.Object.FindObjectOfType<T>();
			}
			return Singleton<T>._instance;
		}
	}

	public virtual void Awake()
	{
		// A duplicate whose Awake sees a different cached instance destroys its whole GameObject.
		if (Singleton<T>.Instance != this)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private static T _instance;
}
