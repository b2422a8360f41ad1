/*
 * Keeps one plank's spawn and resting local transforms as position, Euler angles and scale, with
 * offsets equal to resting minus spawn. LerpTransform places the plank by Lerp, 0 at spawn and 1
 * at resting, and each restore sets Lerp to match its pose. SetResting bakes the current transform
 * into the mesh first, and BakeUVs writes the animation data into the plank's own mesh channels
 * and colors. Update runs the action of each ticked inspector flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class FortPlank : MonoBehaviour {
	public Vector3 offsetPosition;
	public Vector3 offsetRotation;
	public Vector3 offsetScale;
	public bool setRestingTransform;
	public Vector3 restingPosition;
	public Vector3 restingRotation;
	public Vector3 restingScale;
	public bool setSpawnTransform;
	public Vector3 spawnPosition;
	public Vector3 spawnRotation;
	public Vector3 spawnScale;
	public bool restoreRestingTransform, restoreSpawnTransform;
	public bool lerpMode;
	[Range(0.0f, 1.0f)] public float Lerp;
	public float startTime, duration;
	public Color color;
	public bool bakeUVs;

	// Update is called once per frame
	void Update () {
		if (bakeUVs) {
			bakeUVs = false;
			BakeUVs();
		}
		if (setRestingTransform) {
			setRestingTransform = false;
			SetResting();
		}
		if (restoreRestingTransform) {
			restoreRestingTransform = false;
			RestoreResting();
		}
		if (setSpawnTransform) {
			setSpawnTransform = false;
			SetSpawn();
		}
		if (restoreSpawnTransform) {
			restoreSpawnTransform = false;
			RestoreSpawn();
		}
		if (lerpMode) {
			LerpTransform();
		}
	}

	public void BakeUVs () {
		// Turning lerpMode off first stops Update from moving the plank again; the restore puts it
		// at its resting pose.
		lerpMode = false;
		RestoreResting();
		// MeshFilter.mesh gives this object its own mesh instance, so edits here do not alter the
		// shared mesh asset.
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		Vector4 uv2 = new Vector4(offsetPosition.x, offsetPosition.y, offsetPosition.z, 0.0f);
		Vector4 uv3 = new Vector4(offsetRotation.x, offsetRotation.y, offsetRotation.z, 0.0f);
		Vector4 uv4 = new Vector4(offsetScale.x, offsetScale.y, offsetScale.z, 0.0f);
		List<Vector2> uvs = new List<Vector2>();
		// Expects channel 0 to have one coordinate per vertex, since uvs[i] is read for every
		// vertex.
		mesh.GetUVs(0, uvs);
		List<Vector4> uv1s = new List<Vector4>();
		List<Vector4> uv2s = new List<Vector4>();
		List<Vector4> uv3s = new List<Vector4>();
		List<Vector4> uv4s = new List<Vector4>();
		List<Color> cols = new List<Color>();
		for (int i = 0; i < mesh.vertexCount; i ++) {
			Vector4 uv1 = new Vector4(uvs[i].x, uvs[i].y, startTime, duration);
			uv1s.Add(uv1);
			uv2s.Add(uv2);
			uv3s.Add(uv3);
			uv4s.Add(uv4);
			cols.Add(color);
		}
		mesh.SetUVs(0, uv1s);
		mesh.SetUVs(1, uv2s);
		mesh.SetUVs(2, uv3s);
		mesh.SetUVs(3, uv4s);
		mesh.SetColors(cols);
	}

	public void CalculateOffsets () {
		offsetPosition = restingPosition - spawnPosition;
		offsetRotation = restingRotation - spawnRotation;
		offsetScale = restingScale - spawnScale;
	}

	public void LerpTransform () {
		// With spawn position (0, 2, 0), offset (0, -2, 0) and Lerp 0.25, the plank sits at (0,
		// 1.5, 0).
		transform.localPosition = Vector3.Lerp(spawnPosition, spawnPosition + offsetPosition, Lerp);
		transform.localEulerAngles = Vector3.Lerp(spawnRotation, spawnRotation + offsetRotation, Lerp);
		transform.localScale = Vector3.Lerp(spawnScale, spawnScale + offsetScale, Lerp);
	}

	public void SetResting () {
		// RebuildMesh resets the transform to zero position, zero rotation and unit scale, so
		// those become the resting values; spawn (0, 2, 0) then gives offset (0, -2, 0).
		RebuildMesh();
		restingPosition = transform.localPosition;
		restingRotation = transform.localEulerAngles;
		restingScale = transform.localScale;
		CalculateOffsets();
	}

	public void RestoreResting () {
		transform.localPosition = restingPosition;
		transform.localEulerAngles = restingRotation;
		transform.localScale = restingScale;
		Lerp = 1;
	}

	public void SetSpawn () {
		spawnPosition = transform.localPosition;
		spawnRotation = transform.localEulerAngles;
		spawnScale = transform.localScale;
		CalculateOffsets();
	}

	public void RestoreSpawn () {
		transform.localPosition = spawnPosition;
		transform.localEulerAngles = spawnRotation;
		transform.localScale = spawnScale;
		Lerp = 0;
	}

	public void RebuildMesh () {
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		List<Vector3> vertices = new List<Vector3>();
		List<Vector3> normals = new List<Vector3>();
		List<Vector4> tangents = new List<Vector4>();
		mesh.GetVertices(vertices);
		mesh.GetNormals(normals);
		mesh.GetTangents(tangents);
		for (var i = 0; i < vertices.Count; i ++) {
			// Vertices go to world space with the current transform, then back through the reset
			// one, keeping their world position while the transform becomes identity.
			vertices[i] = transform.TransformPoint(vertices[i]);
			normals[i] = transform.TransformDirection(normals[i]);
			// TransformDirection works on a Vector3 and drops w, so the handedness is added back.
			tangents[i] = (Vector4)transform.TransformDirection(tangents[i]) + new Vector4(0, 0, 0, tangents[i].w);
		}
		transform.localPosition = Vector3.zero;
		transform.localEulerAngles = Vector3.zero;
		transform.localScale = Vector3.one;
		for (var i = 0; i < vertices.Count; i ++) {
			vertices[i] = transform.InverseTransformPoint(vertices[i]);
			normals[i] = transform.InverseTransformDirection(normals[i]);
			tangents[i] = (Vector4)transform.InverseTransformDirection(tangents[i]) + new Vector4(0, 0, 0, tangents[i].w);
		}
		mesh.SetVertices(vertices);
		mesh.SetNormals(normals);
		mesh.SetTangents(tangents);
		// Vertices moved, so bounds are recomputed for culling.
		mesh.RecalculateBounds();
	}
}
