/*
 * Moves a background layer horizontally after the main camera for parallax: the middle layer eases
 * toward half the camera position, and any other layer toward 0.9 of it.
 */
using UnityEngine;

public class MapMove : MonoBehaviour
{
    private bool moveable = false;
    private Transform _followTransform; //跟随的对象
    private Vector3 m_TargetPosition;
    private float moveValue = 1f;
    
    private float speed = 10f;

    public MapType myLayer;
    private Vector3 tempPos;
    private Vector3 myPosition;
    private Transform myTransform;
    
    void Start()
    {
        _followTransform = GameObject.Find("Main Camera").transform;
        myPosition = transform.position; 
        myTransform = transform;
    }

    void FixedUpdate()
    {
        m_TargetPosition = _followTransform.position;
        if (myLayer == MapType.MapMiddle)
        {
            // Each physics step covers speed × delta of the remaining gap; with a 0.02 s step that
            // is 0.2.
            tempPos = Vector3.Lerp(myTransform.position, m_TargetPosition * 0.5f, speed * Time.deltaTime);
        }
        else
        {
            tempPos = Vector3.Lerp(myTransform.position, m_TargetPosition * 0.9f, speed * Time.deltaTime);
        }
        
        // Only x follows the camera; y and z stay at the values captured in Start.
        myTransform.position = new Vector3(tempPos.x, myPosition.y,myPosition.z);
    }
}
