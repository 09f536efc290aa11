/*
 * Every frame, reads managed heap size in whole megabytes and forces a full collection once it
 * reaches the configured limit.
 */
using System;
using System.Collections;
using UnityEngine;

public class GCCollector : MonoBehaviour
{
	private void Start()
	{
		base.StartCoroutine("GCCollect");
	}

	private IEnumerator GCCollect()
	{
		for (;;)
		{
			// Integer division truncates, so 18.9 MB reads as 18.
			this.debug_max_allocation_size = (float)(GC.GetTotalMemory(false) / 1024L / 1024L);
			if (this.debug_max_allocation_size >= this.max_allocation_size)
			{
				GC.Collect();
			}
			yield return true;
		}
	}

	[Tooltip("Maximum memory allocation (MB)")]
	public float max_allocation_size = 18f;

	[SerializeField]
	private float debug_max_allocation_size;
}
