/*
 * Vector helpers. ToCustomString prints four components at one decimal, separated by slashes. ToHV
 * turns a direction into signed degrees from forward: yaw about up in y, and pitch in the YZ plane
 * in x.
 */
using UnityEngine;

public static class ExtensionMethods
{
    public static string ToCustomString(this Vector4 vector)
    {
        return string.Format("{0}/{1}/{2}/{3}", vector.x.ToString("F1"), vector.y.ToString("F1"), vector.z.ToString("F1"), vector.w.ToString("F1"));
    }

    public static Vector2 ToHV(this Vector3 point) {

        Vector2 returnV2 = Vector2.zero;
        Vector3 Horizontal = new Vector3(point.x, 0f, point.z).normalized;
        returnV2.y = Vector3.SignedAngle(Vector3.forward, Horizontal, Vector3.up);
        Vector3 Vertical = new Vector3(0f, point.y, point.z).normalized;
        returnV2.x = Vector3.SignedAngle(Vector3.forward, Vertical, Vector3.left);

        return returnV2;
    }
}
