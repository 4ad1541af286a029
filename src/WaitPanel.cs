using UnityEngine;

/// <summary>
/// 等待界面：the component of the WaitPanel prefab.
/// </summary>
public class WaitPanel : MonoBehaviour
{
}
