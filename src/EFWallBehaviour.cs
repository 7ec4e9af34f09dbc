/*
 * Start caches the first child and runs UpdateLookAtPoint once. That method aims the child at
 * NextPoint and shows the child's own first child only while NextPoint is set.
 */
using UnityEngine;

public class EFWallBehaviour : MonoBehaviour
{
    Transform EFWallObj;
    public Transform NextPoint;

    // Start is called before the first frame update
    void Start()
    {
        EFWallObj = transform.GetChild(0);
        UpdateLookAtPoint();
    }

    public void UpdateLookAtPoint() {
        if (NextPoint != null)
        {
            EFWallObj.GetChild(0).gameObject.SetActive(true);
            EFWallObj.transform.LookAt(NextPoint);
        }
        else
        {
            EFWallObj.GetChild(0).gameObject.SetActive(false);
        }
    }
}
