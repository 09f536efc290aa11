/*
 * Race chronometer singleton. While active and unpaused, each frame adds the elapsed time in
 * hundredths of a second, carrying into seconds and minutes. While active, it also formats the
 * time and pushes it to the UI, even when paused. StartTimerRace resets and starts it, and
 * RaceManager's pause event toggles pauseTimer between the subscribe and unsubscribe calls.
 */
using UnityEngine;

public class TimeController : Singleton<TimeController>
{
    float seconds;
    float minutes;
    float milliseconds;


    public bool activeTimer;
    public bool pauseTimer;

    string timeRace="00:00.00";

    private void Update()
    {
        if (activeTimer)
        {
            if (!pauseTimer)
            {
                // deltaTime * 100 counts hundredths; for example, 0.016 s adds 1.6.
                milliseconds += Time.deltaTime * 100;

                // At 100 the counter carries one second and keeps the excess.
                if (milliseconds >= 100)
                {
                    milliseconds -= 100;
                    seconds++;
                    if (seconds > 59)
                    {
                        seconds = 0;
                        minutes++;
                    }
                }
            }
            

            // For example, 1 minute, 5 seconds and 42.7 hundredths shows as 01:05:42.
            timeRace = string.Format("{0:00}:{1:00}:{2:00}", minutes, seconds, (int)milliseconds);
            UIManager.instance.UpdateRaceTime(timeRace);

        }
    }

    public void OnSubscribePauseChrono()
    {
        pauseTimer = false;
        // A C# event keeps duplicate handlers, so a second call without unsubscribing makes
        // PauseTimer run twice per event.
        RaceManager.Instance.OnPauseRace += PauseTimer;
    }

    public void OnUnSubscribePauseChrono()
    {
        pauseTimer = false;
        activeTimer = false;
        RaceManager.Instance.OnPauseRace -= PauseTimer;
    }

    public void PauseTimer(bool pause)
    {
        if (activeTimer)
        {
            pauseTimer = pause;
        }
    }

    public void StartTimerRace()
    {

        milliseconds = 0;
        seconds = 0;
        minutes = 0;
        activeTimer = true;
    }
}
