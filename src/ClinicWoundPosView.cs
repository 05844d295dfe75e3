/*
 * Attaches this object to the scene object named BoneName, applying pos, rotate and unit scale; it
 * searches every frame until that object exists.
 */
using UnityEngine;

public class ClinicWoundPosView : MonoBehaviour {

    public string BoneName;
    public Vector3 pos;
    public Vector3 rotate;

    GameObject ObjParent;

    void Update()
    {
        if (ObjParent == null && GameObject.Find(BoneName) != null)
        {
            ObjParent = GameObject.Find(BoneName);

            transform.SetParent(ObjParent.transform);
            transform.localPosition = pos;
            transform.localEulerAngles = rotate;
            transform.localScale = Vector3.one;
        }
    }
}
