using System.Collections.Generic;
using UnityEngine;

public class SkinnedMeshCombiner : MonoBehaviour {

	/// <summary>
	/// Merges every child skinned mesh into one renderer on this object, with a single atlas
	/// texture and material.
	/// </summary>
	void Start () {
		SkinnedMeshRenderer[] skinnedMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>(); 
		List<Transform> boneList = new List<Transform>(); 
		List<BoneWeight> weightList = new List<BoneWeight>(); 
		List<CombineInstance> combineInstanceList = new List<CombineInstance>(); 
		List<Texture2D> textureList = new List<Texture2D>(); 

		int numberSubMeshes = 0; 
		foreach (SkinnedMeshRenderer smr in skinnedMeshRenderers) { 
			numberSubMeshes += smr.sharedMesh.subMeshCount; 
		} 
		int[] vertexCounts = new int[numberSubMeshes]; 
		int boneOffset = 0; 

		for (int i = 0; i < skinnedMeshRenderers.Length; i++) { 
			SkinnedMeshRenderer smri = skinnedMeshRenderers[i];

			BoneWeight[] boneWeights = smri.sharedMesh.boneWeights; 
			//Add new bone weight to shared bone weight list for new mesh
			foreach (BoneWeight bw in boneWeights) { 
				BoneWeight bw1 = bw; 
				// Shifts indices by the bones already added, e.g. after a mesh with 5 bones the
				// next mesh's bone 0 becomes 5.
				bw1.boneIndex0 += boneOffset; 
				bw1.boneIndex1 += boneOffset; 
				bw1.boneIndex2 += boneOffset; 
				bw1.boneIndex3 += boneOffset; 
				weightList.Add(bw1); 
			} 
			//Add to next bone index for new mesh new bone weight
			boneOffset += smri.bones.Length; 

			//Transforms of Bones with new mesh
			foreach (Transform bone in smri.bones) { 
				boneList.Add(bone); 
			} 

			// material.maintexture is the atlas texture used to add each separate texture to the uv's of each individual bone 
			// these are added to the uv's which all bone's share
			if (smri.material.mainTexture != null) { 
				textureList.Add(smri.GetComponent<Renderer>().material.mainTexture as Texture2D); 
			} else {
				// A mesh without a texture still takes an atlas rect, so the rects keep the mesh order.
				textureList.Add(Texture2D.whiteTexture);
			}
			CombineInstance ci = new CombineInstance(); 
			ci.mesh = smri.sharedMesh; 
			// Each mesh's vertex count, used below to pick the atlas rect for its vertices.
			vertexCounts[i] = ci.mesh.vertexCount; 
			ci.transform = transform.worldToLocalMatrix * smri.transform.localToWorldMatrix; 
			combineInstanceList.Add(ci); 
			// Destroy is deferred to the end of the frame, so the shared meshes are still readable
			// for the combine below.
			Destroy(smri.gameObject);

		}

		List<Matrix4x4> poses = new List<Matrix4x4>(); 
		for (int i=0; i < boneList.Count; i++) {
			// One bind pose per bone, in the same order as boneList and the shifted bone weights:
			// from this object's space, where the combined vertices are, into the bone's.
			poses.Add(boneList[i].worldToLocalMatrix * transform.localToWorldMatrix); 
		} 

		// Combine the skinned meshes
		SkinnedMeshRenderer r = transform.gameObject.AddComponent<SkinnedMeshRenderer>(); 
		r.sharedMesh = new Mesh(); 
		// Merging into one submesh and baking each transform lets a single material cover the
		// result; vertices follow the list order.
		r.sharedMesh.CombineMeshes(combineInstanceList.ToArray(), true, true); 

		//Create a new texture atlas for the new mesh
		Texture2D texture = new Texture2D(128, 128); 
		// Returns one rect per texture in atlas UV space, in input order; the texture may be
		// resized to fit them.
		Rect[] packingResult = texture.PackTextures(textureList.ToArray(), 0); 
		//Get the uv's of the new mesh
		Vector2[] atlasUVs = r.sharedMesh.uv; 
		Vector2[] updatedUVs = new Vector2[atlasUVs.Length]; 

		//Adjust the uv's to have the correct uv from the texture in the atlas
		//so instead of the normal 0-1, it will be adjusted to the position of that texture within the atlas
		int h = 0; 
		int lastVertexOffset = 0; 
		// Remaps each vertex's 0 to 1 UV into the atlas rect of its source mesh, using the stored
		// vertex counts.
		for (int j = 0 ; j < updatedUVs.Length; j++) { 
			if (j >= vertexCounts[h] + lastVertexOffset) { 
				lastVertexOffset += vertexCounts[h]; 
				h++; 
			} 
			updatedUVs[j].x = Mathf.Lerp(packingResult[h].xMin, packingResult[h].xMax, atlasUVs[j].x); 
			updatedUVs[j].y = Mathf.Lerp(packingResult[h].yMin, packingResult[h].yMax, atlasUVs[j].y); 
		} 

		//Assign the new texture, shader, uv, bones, boneweights and bindposes to the new mesh
		Material newMaterial = new Material(Shader.Find("Diffuse")); 
		newMaterial.mainTexture = texture; 
		r.sharedMesh.uv = updatedUVs; 
		r.sharedMaterial = newMaterial; 
		r.bones = boneList.ToArray(); 
		r.sharedMesh.boneWeights = weightList.ToArray(); 
		r.sharedMesh.bindposes = poses.ToArray(); 
		// Recomputed after the vertex data changes so culling uses the merged mesh's extent.
		r.sharedMesh.RecalculateBounds(); 
	}
	
}
