/*
 * Shows four colour bubbles in turn: each is tinted from the given list, faded in with a
 * punch-scale, held, then faded out, and the next one starts half a second later.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using UniRx;
using Unity.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ObreTro.TombDigger
{
    public class DanceUI : MonoBehaviour
    {
        public Image FirstColorBubble;

        public Image SecondColorBubble;

        public Image ThirdColorBubble;

        public Image FourthColorBubble;

        public async Task Launch(List<PlayerControler.ButtonColors> colors)
        {
            var colorBubbles = new List<Image>();
            colorBubbles.Add(FirstColorBubble);
            colorBubbles.Add(SecondColorBubble);
            colorBubbles.Add(ThirdColorBubble);
            colorBubbles.Add(FourthColorBubble);
            // Only the first four colours are used; a shorter list throws before any bubble
            // changes.
            if (colors.Count < colorBubbles.Count)
                throw new System.Exception("Colors array too small");
            GameManager game = FindObjectOfType<GameManager>();
            for (int i = 0; i < colorBubbles.Count; i++)
            {
                Image image = colorBubbles[i];
                // The first Image below the bubble takes the colour, not the bubble's own Image.
                image.gameObject.Descendants().OfComponent<Image>().First().color = game.ColorFromEnum(colors[i]);
                image.GetComponent<CanvasGroup>().alpha=0;
                var seq=DOTween.Sequence();
                seq.Append(image.GetComponent<CanvasGroup>().DOFade(1f, 0.2f));
                // Join runs the punch alongside the fade-in rather than after it.
                seq.Join(image.transform.DOPunchScale(new Vector3(1.5f, 1.5f), 0.5f, 10, 1f));
                seq.AppendInterval(1f);
                seq.Append(image.GetComponent<CanvasGroup>().DOFade(0f, 1f));
                // Sequences are not awaited, so bubbles overlap, and Launch returns after about 2
                // seconds, before the last bubble has faded out.
                await Observable.Timer(System.TimeSpan.FromSeconds(0.5));
            }
        }
        
    }
}
