/*
 * Each time the left mouse button goes down, this raycasts the UI under the cursor through the
 * GraphicRaycaster on the same object. It logs the name of every object hit, between begin and end
 * marker lines.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DebugPrintRaycastHit : MonoBehaviour
{
    GraphicRaycaster m_Raycaster;
    PointerEventData m_PointerEventData;
    EventSystem m_EventSystem;

    public void Start()
    {
        m_Raycaster = GetComponent<GraphicRaycaster>();
        // Both components are looked up on this same GameObject, so the raycaster and event system
        // must sit beside this script.
        m_EventSystem = GetComponent<EventSystem>();
    }

    public void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            m_PointerEventData = new PointerEventData(m_EventSystem);
            m_PointerEventData.position = Input.mousePosition;

            // A fresh list is made for each press, so hits from earlier clicks are never mixed in;
            // when nothing is hit, only the two marker lines are logged.
            List<RaycastResult> results = new List<RaycastResult>();
            m_Raycaster.Raycast(m_PointerEventData, results);

            Debug.Log("/////// Begin debug output ///////");
            foreach (RaycastResult result in results)
                Debug.Log("Hit " + result.gameObject.name);
            Debug.Log("/////// End debug output ///////");
        }
    }
}
