using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Switches the top-level UI pages.
/// </summary>
public class PanelState : MonoBehaviour
{
    public static PanelState Instance;

    public enum TopPanels { Homepage, PointCloud, DataMonitor, Performance, Settings }

    /// <summary>
    /// One page object per TopPanels value, in enum order.
    /// </summary>
    public List<GameObject> Pages = new List<GameObject>();

    private void Awake()
    {
        if (Instance == null) Instance = this;
    }

    /// <summary>
    /// Shows that page and hides the others; the data monitor and performance pages switch their
    /// statistics on while shown.
    /// </summary>
    public void OpenTopPanel(TopPanels panel)
    {
        for (int i = 0; i < Pages.Count; i++)
        {
            Pages[i].SetActive(i == (int)panel);
        }
        DataMonitor.Instance.IsDataMonitorPage = panel == TopPanels.DataMonitor;
        PointCloudPerformance.Instance.IsPerformancePage = panel == TopPanels.Performance;
        Debug.Log("PanelState: " + panel);
    }
}
