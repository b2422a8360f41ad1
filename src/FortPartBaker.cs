/*
 * Runs one-shot actions across its FortPlank children from inspector toggles: Start gathers the
 * planks once, and Update clears each set flag and applies its action to every plank. Randomizing
 * fills each plank's duration, start time and color from the ranges here. BakeCombinedMesh merges
 * all plank meshes into one mesh in this object's local space, packing per-plank animation data
 * into colors and four UV channels, and shows it on previewObj; SaveMesh then stores a copy of
 * that mesh as an asset.
 */
using UnityEngine;
using UnityEditor;
using System.Collections.Generic;

public class FortPartBaker : MonoBehaviour {
	public Mesh combinedMesh;
	public GameObject previewObj;
	public bool setRestingTransform, setSpawnTransform, restoreRestingTransform, restoreSpawnTransform;
	public Vector2 durationRange;
	public bool randomizeDuration;
	public Vector2 startTimeRange;
	public bool randomizeStartTime;
	public Gradient colorRange;
	public bool randomizeColors;
	public bool lerpMode;
	[Range(0.0f, 1.0f)] public float Lerp;
	public bool bakeUVs, bakeCombinedMesh, saveMesh;
	/// <summary>
	/// Filled only in Start, so planks added or removed later are not seen by any action.
	/// </summary>
	List<FortPlank> planks = new List<FortPlank>();

	// Use this for initialization
	void Start () {
		planks.AddRange (GetComponentsInChildren<FortPlank>());
	}
	
	// Update is called once per frame
	void Update () {
		if (bakeCombinedMesh) {
			bakeCombinedMesh = false;
			BakeCombinedMesh();
		}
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
		// Not cleared: while on, the slider is pushed to every plank each frame, after the
		// restores, overriding the Lerp they set.
		if (lerpMode) {
			LerpTransform();
		}
		if (randomizeDuration) {
			randomizeDuration = false;
			RandomizeDuration();
		}
		if (randomizeStartTime) {
			randomizeStartTime = false;
			RandomizeStartTime();
		}
		if (randomizeColors) {
			randomizeColors = false;
			RandomizeColors();
		}
		if (saveMesh) {
			saveMesh = false;
			SaveMesh();
		}
	}

	public void LerpTransform () {
		foreach (FortPlank p in planks) {
			p.Lerp = Lerp;
			p.LerpTransform();
		}
	}

	public void BakeUVs () {
		foreach (FortPlank p in planks) {
			p.BakeUVs();
		}
	}

	public void SetResting () {
		foreach (FortPlank p in planks) {
			p.SetResting();
		}
	}

	public void RestoreResting () {
		foreach (FortPlank p in planks) {
			p.RestoreResting();
		}
	}

	public void SetSpawn () {
		foreach (FortPlank p in planks) {
			p.SetSpawn();
		}
	}

	public void RestoreSpawn () {
		foreach (FortPlank p in planks) {
			p.RestoreSpawn();
		}
	}

	public void RandomizeDuration () {
		foreach (FortPlank p in planks) {
			// Each plank gets its own draw, with x as minimum and y as maximum.
			p.duration = Random.Range(durationRange.x, durationRange.y);
		}
	}

	public void RandomizeStartTime () {
		foreach (FortPlank p in planks) {
			p.startTime = Random.Range(startTimeRange.x, startTimeRange.y);
		}
	}

	public void RandomizeColors () {
		foreach (FortPlank p in planks) {
			// Samples the gradient at a random point, so every plank gets a color lying on
			// colorRange.
			p.color = colorRange.Evaluate(Random.Range(0.0f, 1.0f));
		}
	}

	public void BakeCombinedMesh () {
		List<Vector3> vertices = new List<Vector3>();
		List<Vector3> normals = new List<Vector3>();
		List<Vector4> tangents = new List<Vector4>();
		List<Color> colors = new List<Color>();
		List<Vector4> uvs = new List<Vector4>();
		List<Vector4> uv2s = new List<Vector4>();
		List<Vector4> uv3s = new List<Vector4>();
		List<Vector4> uv4s = new List<Vector4>();
		List<int> indices = new List<int>();
		foreach (FortPlank p in planks) {
			Mesh mesh = p.GetComponent<MeshFilter>().mesh;
			Transform planktr = p.GetComponent<Transform>();
			// Triangle indices are shifted by the vertices already added; if the first plank has
			// 24 vertices, the second plank's index 0 becomes 24.
			int offset = vertices.Count;
			for (int i = 0; i < mesh.vertexCount; i ++) {
				// Plank-local points go through world space into this object's local space, so the
				// merged mesh matches the current layout under this transform.
				Vector3 worldPos = planktr.TransformPoint(mesh.vertices[i]);
				Vector3 pos = transform.InverseTransformPoint(worldPos);
				vertices.Add(pos);
				Vector3 worldNormal = planktr.TransformDirection(mesh.normals[i]);
				Vector3 normal = transform.InverseTransformDirection(worldNormal);
				normals.Add(normal);
				Vector4 worldTangent = planktr.TransformDirection(mesh.tangents[i]);
				Vector4 tangent = transform.InverseTransformDirection(worldTangent);
				// Directions drop w; keep the handedness the bitangent is built from.
				tangent.w = mesh.tangents[i].w;
				tangents.Add(tangent);
				colors.Add(p.color);
				Vector2 uv = mesh.uv[i];
				// Channel 0 packs the texture coordinate with start time and duration: uv (0.5,
				// 1), start 2, duration 3 gives (0.5, 1, 2, 3).
				Vector4 uv1 = new Vector4(uv.x, uv.y, p.startTime, p.duration);
				uvs.Add(uv1);
				// The plank origin in this object's space is split across the w of channels 1 to
				// 3, next to the position, rotation and scale offsets.
				Vector3 absPlankOrigin = planktr.TransformPoint(Vector3.zero);
				Vector3 plankOrigin = transform.InverseTransformPoint(absPlankOrigin);
				Vector4 uv2 = new Vector4(p.offsetPosition.x, p.offsetPosition.y, p.offsetPosition.z, plankOrigin.x);
				uv2s.Add(uv2);
				Vector4 uv3 = new Vector4(p.offsetRotation.x, p.offsetRotation.y, p.offsetRotation.z, plankOrigin.y);
				uv3s.Add(uv3);
				Vector4 uv4 = new Vector4(p.offsetScale.x, p.offsetScale.y, p.offsetScale.z, plankOrigin.z);
				uv4s.Add(uv4);
			}
			for (int i = 0; i < mesh.triangles.Length; i ++) {
				indices.Add(mesh.triangles[i] + offset);
			}
		}
		combinedMesh = new Mesh();
		combinedMesh.SetVertices(vertices);
		combinedMesh.SetNormals(normals);
		combinedMesh.SetTangents(tangents);
		combinedMesh.SetColors(colors);
		combinedMesh.SetUVs(0, uvs);
		combinedMesh.SetUVs(1, uv2s);
		combinedMesh.SetUVs(2, uv3s);
		combinedMesh.SetUVs(3, uv4s);
		combinedMesh.SetTriangles(indices, 0);
		previewObj.GetComponent<MeshFilter>().mesh = combinedMesh;
	}

	public void SaveMesh () {
		SaveMesh(combinedMesh, "Fort Part", true, false);
	}

	void SaveMesh(Mesh mesh, string name, bool makeNewInstance, bool optimizeMesh){
		// With makeNewInstance the asset gets a copy, so the preview keeps its own mesh object.
		Mesh meshToSave = makeNewInstance ? Object.Instantiate(mesh) : mesh;
		if (optimizeMesh) {
			MeshUtility.Optimize(meshToSave);
		}
		AssetDatabase.CreateAsset(meshToSave, "Assets/" + name + ".asset");
		AssetDatabase.SaveAssets();
	}
}
