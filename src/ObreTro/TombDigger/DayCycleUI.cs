/*
 * Shows one time-of-day image and a day counter, kept in step with the GameManager's reactive time
 * and day values. Both subscriptions are made in Start and end when this component is destroyed.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace ObreTro.TombDigger
{
    public class DayCycleUI : MonoBehaviour
    {
        public Image MorningSprite;
        public Image NoonSprite;
        public Image EveningSprite;
        public Image SunDawnSprite;
        public Image MidnightSprite;
        public Image SunsetSprite;

        public Text CounterText;

        private GameManager _gameManager;

        public void Start()
        {
            // Expects a GameManager somewhere in the scene, because both subscriptions below are
            // made on it.
            _gameManager = FindObjectOfType<GameManager>();
            // The morning image is shown until the first time-of-day value arrives.
            MorningSprite.gameObject.SetActive(true);

            _gameManager.TimeOfDayReactive
                .TakeUntilDestroy(this)
                .Subscribe(t =>
                {
                    // Each notification sets all six images, so only the image matching the
                    // current value stays active, and a value matching none of them hides all six.
                    MorningSprite.gameObject.SetActive(t == GameManager.TimesOfDay.Morning);
                    NoonSprite.gameObject.SetActive(t == GameManager.TimesOfDay.Noon);
                    EveningSprite.gameObject.SetActive(t == GameManager.TimesOfDay.Evening);
                    SunDawnSprite.gameObject.SetActive(t == GameManager.TimesOfDay.Sundawn);
                    MidnightSprite.gameObject.SetActive(t == GameManager.TimesOfDay.MidNight);
                    SunsetSprite.gameObject.SetActive(t == GameManager.TimesOfDay.Sunset);
                });

            _gameManager.NumberOfDaysReactive
                .TakeUntilDestroy(this)
                .Subscribe(d =>
                {
                    // Only the number is shown, with no label.
                    CounterText.text = d.ToString();
                });
        }
    }
}
