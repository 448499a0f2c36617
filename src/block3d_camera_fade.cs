/*
 * Fades the camera with iTween when the scene starts. Start calls fadeOut, which adds a fade
 * overlay from m_cameraTexture at depth 200, sets its alpha to 0 and tweens it to 1 over three
 * seconds. fadeIn does the reverse over one second.
 */
using UnityEngine;

public class block3d_camera_fade : MonoBehaviour
{
    public Texture2D m_cameraTexture ;
  

    // Use this for initialization
    void Start()
    {
        fadeOut();
    }

    // Update is called once per frame
    void Update()
    {
     
    }

    void fadeIn()
    {
        iTween.CameraFadeAdd(m_cameraTexture, 200);
        iTween.CameraFadeFrom(1, 0);
        iTween.CameraFadeTo(0, 1);

    }

    void fadeOut()
    {
        iTween.CameraFadeAdd(m_cameraTexture, 200);
        iTween.CameraFadeFrom(0, 0);
        iTween.CameraFadeTo(1, 3);
    }

}
