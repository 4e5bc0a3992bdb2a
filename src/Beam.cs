/*
 * Draws a straight beam from three instantiated prefab parts: start and end markers plus a body
 * whose LineRenderer draws the line. Each Activate overload stores either a GameObject anchor or a
 * fixed position for each end, then instantiates the parts and places them. While the beam is
 * active, Update re-reads anchored ends every frame. An optional raycast cuts the drawn end at the
 * first collider in the way. Destroy removes the parts and deactivates the beam.
 */
using System;
using UnityEngine;

public class Beam : MonoBehaviour {
    [Serializable]
    public class BeamParts
    {
        public GameObject start;
        public GameObject body;
        public GameObject end;
    }

    public BeamParts prefab;

    GameObject start;
    GameObject body;
    GameObject end;

    LineRenderer lineRenderer;

    public bool isActive;

    public GameObject startAnchor;
    public GameObject endAnchor;
    public Vector3 startPos;
    public Vector3 endPos;
    /// <summary>
    /// Distance pulled back from the drawn end toward the start, applied to both the line and the
    /// end marker.
    /// </summary>
    public float beamEndOffset;

    public bool stopAtCollision = true;

    public void Activate(Vector3 startPos, Vector3 endPos)
    {
        // Anchors are cleared so the given positions are used; with both anchors null, Update
        // leaves this beam where it is.
        startAnchor = null;
        endAnchor = null;
        this.startPos = startPos;
        this.endPos = endPos;
        InstantiateBeam();
        PositionBeam();
    }

    public void Activate(GameObject startObject, GameObject endObject)
    {
        // Null checks come before any field changes, so a rejected call leaves earlier anchors
        // untouched.
        if (startObject == null)
        {
            Debug.LogError("startObject passed into Beam.cs is NULL!");
            return;
        }

        if (endObject == null)
        {
            Debug.LogError("endObject passed into Beam.cs is NULL!");
            return;
        }

        startAnchor = startObject;
        endAnchor = endObject;
        InstantiateBeam();
        PositionBeam();
    }

    public void Activate(GameObject startObject, Vector3 endPos)
    {
        if (startObject == null)
        {
            Debug.LogError("startObject passed into Beam.cs is NULL!");
            return;
        }

        startAnchor = startObject;
        endAnchor = null;
        this.endPos = endPos;
        InstantiateBeam();
        PositionBeam();
    }

    public void Activate(Vector3 startPos, GameObject endObject)
    {
	    
	if (endObject == null)
        {
            Debug.LogError("endObject passed into Beam.cs is NULL!");
            return;
        }
        
		endAnchor = endObject;
		startAnchor = null;

		this.startPos = startPos;

        InstantiateBeam();
        PositionBeam();
    }

    void InstantiateBeam()
    {
        if (prefab == null)
        {
            Debug.LogError("Beam.cs is missing prefab reference! Cannot instantiate beam.");
            return;
        }

        start = Instantiate(prefab.start, new Vector3(0, 0, 0), Quaternion.identity);
        end = Instantiate(prefab.end, new Vector3(0, 0, 0), Quaternion.identity);
        body = Instantiate(prefab.body, new Vector3(0, 0, 0), Quaternion.identity);
        
        lineRenderer = body.GetComponent<LineRenderer>();

	// isActive is only set here, so when the prefab check returns early, PositionBeam and Update
	// do nothing.
	isActive = true;
    }

    void PositionBeam()
    {
        if (!isActive)
        {
            return;
        }

        if (startAnchor != null)
        {
            startPos = startAnchor.transform.position;
        }

        if (endAnchor != null)
        {
            endPos = endAnchor.transform.position;
        }

        // direction is taken before a collision clips the drawn end, so the end offset still
        // follows the original line; endPos itself is kept for later frames.
        var direction = endPos - startPos;
        var drawnEnd = endPos;
        RaycastHit hit;
        // The ray is as long as the start-to-end distance, so only colliders between the two
        // points shorten the beam.
        if (stopAtCollision && Physics.Raycast(startPos, direction, out hit, direction.magnitude))
        {
            drawnEnd = hit.point;
        }

        var normalized = direction.normalized;
        // Example: start (0,0,0), end (10,0,0), beamEndOffset 1 and no hit draw to (9,0,0); a hit
        // at (4,0,0) draws to (3,0,0). Coinciding ends give a zero direction and no offset.
        var offsetEnd = drawnEnd - normalized*beamEndOffset;

        lineRenderer.SetVertexCount(2);
        lineRenderer.SetPosition(0, startPos);
        lineRenderer.SetPosition(1, offsetEnd);

        start.transform.position = startPos;
        end.transform.position = offsetEnd;

        start.transform.LookAt(offsetEnd);
        end.transform.LookAt(startPos);
    }

    public void Destroy()
    {
        // These calls resolve to Unity's Object.Destroy, not this parameterless method, which
        // RPGCharacterAdapter calls by name through Invoke.
        Destroy(start);
        Destroy(end);
        Destroy(body);
        startAnchor = null;
        endAnchor = null;
        isActive = false;
    }

    public void Update()
    {
        if (!isActive) return;
        if (startAnchor == null && endAnchor == null) return;

        PositionBeam();
    }
}
