// Stands in for NGUI's UIPanel: the container that draws its widgets (nothing is drawn here).
using UnityEngine;

public class UIPanel : MonoBehaviour
{
}
