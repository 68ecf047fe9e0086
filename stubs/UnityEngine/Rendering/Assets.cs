// Stand-in for UnityEngine (rendering): assets and renderers keep the values set on them (no renderer).
namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class RenderTexture : Texture { }
    public class Sprite : Object { }
    public class Material : Object { }
    public class Mesh : Object { }
    public class Renderer : Component { }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { }
    public class LineRenderer : Renderer { }
    public class TrailRenderer : Renderer { }
    public class Camera : Behaviour { }
    public class Light : Behaviour { }
}
