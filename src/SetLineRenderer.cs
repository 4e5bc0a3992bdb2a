/*
 * Keeps a two-point LineRenderer stretched between two anchor objects, reading both anchor
 * positions every frame.
 */
using UnityEngine;

public class SetLineRenderer : MonoBehaviour
{
	public LineRenderer lr;
	public GameObject startAnchor;
	public GameObject endAnchor;

	void Start()
	{
		if (lr == null)
		{
			lr = GetComponent<LineRenderer>();
		}
	}

	void Update()
	{
		lr.SetPosition(0, startAnchor.transform.position);
		lr.SetPosition(1, endAnchor.transform.position);
	}
}
