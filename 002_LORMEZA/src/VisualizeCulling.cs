using UnityEngine;

public class VisualizeCulling : MonoBehaviour {
	public Camera mainCam;
	public int renderLayer;
	public int cullLayer;

	private Bounds b;
	// Frustrum planes
	private Plane[] frustrumPlanes = new Plane[6];
	
	/// <summary>
	/// Bounds are read only once, so the visibility test keeps Awake's position and size even if
	/// the object later moves.
	/// </summary>
	private void Awake() {
		b = GetComponent<Renderer>().bounds;
	}
	
	// IsVisible checks if this game object is visible from a camera
	private bool IsVisible(Camera camera, Bounds bounds)
	{
		GeometryUtility.CalculateFrustumPlanes(camera.cullingMatrix, frustrumPlanes); 
		return GeometryUtility.TestPlanesAABB(frustrumPlanes, bounds);
	}

	private void Update() {
		if (IsVisible(mainCam, b)) {
			gameObject.layer = renderLayer;	
		} else {
			gameObject.layer = cullLayer;	
		}
	}
}
