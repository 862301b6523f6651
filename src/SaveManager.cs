using UnityEngine;

public class SaveManager : MonoBehaviour
{
}
