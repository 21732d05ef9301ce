// Stand-in for Unity's Camera (at its transform looking down +z, over the whole screen; perspective with a vertical
// field of view, or orthographic) and RectTransformUtility.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5;
        public Color backgroundColor { get; set; } = new Color(49 / 255f, 77 / 255f, 121 / 255f, 5 / 255f);

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in StandInPlayerLoop.objects)
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    foreach (Camera c in go.GetComponents<Camera>()) if (c.enabled) return c;
                }
                return null;
            }
        }

        /// <summary>As in Unity, a camera is perspective unless set orthographic.</summary>
        public bool orthographic { get; set; }
        const float fieldOfView = 60;

        /// <summary>Half the view's height and width at distance z in front of the camera.</summary>
        float HalfHeight(float z) => orthographic ? orthographicSize : z * (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        float HalfWidth(float z) => HalfHeight(z) * Screen.width / Screen.height;

        /// <summary>Camera space: x right, y up, z the distance in front of the camera.</summary>
        Vector3 ToCamera(Vector3 world)
        {
            Quaternion r = transform.rotation;
            return new Quaternion(-r.x, -r.y, -r.z, r.w) * (world - transform.position);
        }

        Vector3 FromCamera(Vector3 local) => transform.position + transform.rotation * local;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = ToCamera(position);
            return new Vector3(l.x / (2 * HalfWidth(l.z)) + 0.5f, l.y / (2 * HalfHeight(l.z)) + 0.5f, l.z);
        }

        /// <summary>z is the distance in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
            => FromCamera(new Vector3((position.x - 0.5f) * 2 * HalfWidth(position.z), (position.y - 0.5f) * 2 * HalfHeight(position.z), position.z));

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
            => ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The screen point on the plane of rect, in rect's local space. Without a camera (an overlay canvas)
        /// screen pixels are world units. True when the plane is hit, inside the rectangle or not.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = cam == null ? new Vector3(screenPoint.x, screenPoint.y, rect.position.z)
                : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z - cam.transform.position.z));
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}
