/*
 * Shows a frame-rate readout. Each frame adds an instantaneous rate to a running sum. Every
 * updateInterval seconds the average is written to a child Text, coloured red below 10, yellow
 * below 30 and green otherwise, and the counters reset.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDFPS : MonoBehaviour
{
     public float updateInterval = 0.5F;
	 private float accum;
	 private int frames;
	 private float timeleft;
	 private Text _uiText;
	
	 private void Awake()
	 {
        _uiText = gameObject.GetComponentInChildren<Text>();
        if (_uiText == null)
        {
            Debug.Log("Unable to initialize UI Text!");
        }

        timeleft = updateInterval;
	 }
    
	 void Update()
     {
         // A paused game has no frame time, so nothing is counted until it resumes.
         if (Time.deltaTime == 0f) return;
         // The countdown uses scaled time, so at double game speed the readout refreshes twice as
         // often.
         timeleft -= Time.deltaTime;
         // deltaTime is already scaled by timeScale, so this ratio gives the real rate. At
         // timeScale 2 and deltaTime 0.04 it adds 50.
         accum += Time.timeScale/Time.deltaTime;
         ++frames;
          
         if( timeleft <= 0.0 ) 
         {
             float fps = accum/frames;
             string format = System.String.Format("{0:F2} FPS", fps);
             _uiText.text = format;
              
             if(fps < 10)
                 _uiText.color = Color.red;
             else
             {
                 if(fps < 30)
                     _uiText.color = Color.yellow;
                 else
                     _uiText.color = Color.green;
             }
             timeleft = updateInterval;
             accum = 0.0F;
             frames = 0;
         }
     }
}
