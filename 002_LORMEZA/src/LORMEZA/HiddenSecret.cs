/*
 * Replaces a fake surface with a hidden object when hit. The current camera view is rendered to a
 * texture, the mesh is remapped and exploded, and the hidden object is shown.
 */
using UnityEngine;

namespace LORMEZA
{
    public class HiddenSecret : MonoBehaviour, IDamageable
    {
		public RenderTexture renderTexture;
		public Material renderMat;
		public GameObject hiddenObject;
		private MeshFilter mf;
		private MeshRenderer rend;
		private MeshExploder exploder;

		private void OnEnable()
		{
			mf = GetComponent<MeshFilter>();
			rend = GetComponent<MeshRenderer>();
			exploder = GetComponent<MeshExploder>();
		}

		public void Reveal()
		{
			Camera.main.targetTexture = renderTexture;
			Camera.main.Render();
			rend.material = renderMat;
			Camera.main.targetTexture = null;

			// mf.mesh gives this filter its own mesh instance, so the shared asset's UVs stay
			// unchanged.
			var mesh = mf.mesh;
			var uvs = mesh.uv;
			var vertices = mesh.vertices;
			for(int i = 0; i < uvs.Length; i++)
			{
				Vector3 worldVert = transform.TransformPoint(vertices[i]);
				Vector3 screenPoint = Camera.main.WorldToViewportPoint(worldVert);
				// Each UV becomes the vertex's viewport position, running 0 to 1 across the screen
				// with depth dropped, which matches the layout of the frame just rendered.
				uvs[i] = screenPoint;
			}
			mesh.uv = uvs;

			mf.mesh = mesh;

			rend.enabled = true;


			exploder.Explode();
			gameObject.SetActive(false);
			hiddenObject.SetActive(true);
		}

		public void TakeHit(Chara damager, DamageType damageType, bool trigger = false)
		{
			Reveal();
		}

		public bool BlockEffects()
		{
			return false;
		}
	}
}
