// Stand-in for ProBuilder 2 (ProBuilder2.Common): the plane generator and the pb_Object/pb_Face
// members that the game's HighlightNearestFace calls. The plane is real geometry (quads with their
// own vertices); nothing is drawn, so mesh updates only keep state.
using UnityEngine;

namespace ProBuilder2.Common
{
    public enum Axis { Up }

    public static class pb_Constant
    {
        private static Material defaultMaterial;
        public static Material DefaultMaterial => defaultMaterial ??= new Material("Default_Prototype");
    }

    public class pb_Face
    {
        public int[] distinctIndices;  // the quad's four vertices
        public Color color = Color.white;  // the last colour SetFaceColor gave this face

        public pb_Face(int[] distinctIndices) { this.distinctIndices = distinctIndices; }
    }

    public class pb_Object : MonoBehaviour
    {
        public pb_Face[] faces = new pb_Face[0];
        public Vector3[] vertices = new Vector3[0];

        public void SetFaceMaterial(pb_Face[] quad, Material mat) { }
        public void SetFaceColor(pb_Face face, Color c) => face.color = c;

        public void ToMesh() { }
        public void Refresh() { }
        public void RefreshColors() { }
    }

    public static class pb_ShapeGenerator
    {
        // As ProBuilder 2: widthCuts and heightCuts are the cuts across the plane, so it has
        // (widthCuts + 1) x (heightCuts + 1) quads, centred on the object's origin. With Axis.Up the
        // plane lies in XZ at y = 0, width along Z and height along X as ProBuilder lays it out.
        public static pb_Object PlaneGenerator(float width, float height, int widthCuts, int heightCuts, Axis axis, bool smooth)
        {
            int w = widthCuts + 1, h = heightCuts + 1;
            float sx = width / w, sy = height / h;
            var v = new Vector3[w * h * 4];
            var f = new pb_Face[w * h];
            for (int y = 0, i = 0; y < h; y++)
                for (int x = 0; x < w; x++, i += 4)
                {
                    float x0 = x * sx - width / 2f, x1 = x0 + sx;
                    float y0 = y * sy - height / 2f, y1 = y0 + sy;
                    v[i + 0] = new Vector3(y0, 0f, x0);
                    v[i + 1] = new Vector3(y0, 0f, x1);
                    v[i + 2] = new Vector3(y1, 0f, x0);
                    v[i + 3] = new Vector3(y1, 0f, x1);
                    f[i / 4] = new pb_Face(new[] { i, i + 1, i + 2, i + 3 });
                }
            var go = new GameObject();
            go.name = "Plane";
            var pb = go.AddComponent<pb_Object>();
            pb.vertices = v;
            pb.faces = f;
            return pb;
        }
    }
}
