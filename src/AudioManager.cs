/*
 * Plays a day track and a night track together, with the night track starting silent. It then
 * crossfades them whenever the GameManager's time of day becomes Morning or Sundawn. The
 * subscription ends when this object is destroyed.
 */
using DG.Tweening;
using UniRx;
using UnityEngine;

public class AudioManager: MonoBehaviour
{
    public AudioSource DaySource;
    public AudioSource NightSource;

    private GameManager _gameManager;
    
    public void Start()
    {
        DaySource.Play();
        NightSource.volume = 0;
        NightSource.Play();

        // The GameManager must be on the same GameObject as this component.
        _gameManager = GetComponent<GameManager>();
        _gameManager
            .TimeOfDayReactive
            .TakeUntilDestroy(this)
            .Where(t => t == GameManager.TimesOfDay.Morning ||
                        t == GameManager.TimesOfDay.Sundawn)
            .Subscribe(t =>
            {
                // Morning brings the day track to full volume over two seconds, and Sundawn does
                // the reverse.
                if (t == GameManager.TimesOfDay.Morning)
                {
                    DaySource.DOFade(1, 2);
                    NightSource.DOFade(0, 2);
                }
                else
                {
                    DaySource.DOFade(0, 2);
                    NightSource.DOFade(1, 2);
                }
            });
    }
}
