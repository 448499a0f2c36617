using UnityEngine;

/// <summary>
/// Holds no behaviour.
/// </summary>
public class block3d_mp_shoot : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
