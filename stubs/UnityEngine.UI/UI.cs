// Stand-in for Unity's UI package (UnityEngine.UI), not the package itself: values only, nothing draws.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class Slider : Behaviour
    {
        float current;
        public float minValue, maxValue = 1;
        public RectTransform handleRect, fillRect;

        /// <summary>Kept within minValue..maxValue.</summary>
        public float value
        {
            get => Mathf.Clamp(current, minValue, maxValue);
            set => current = Mathf.Clamp(value, minValue, maxValue);
        }

        /// <summary>
        /// Same as the value setter in this stub, which has no onValueChanged. Unity's version
        /// skips that event.
        /// </summary>
        public void SetValueWithoutNotify(float input) => value = input;
    }

    public class Toggle : Behaviour
    {
        bool state;
        public ToggleGroup group;

        /// <summary>Turning one on turns the others of its group off.</summary>
        public bool isOn
        {
            get => state;
            set
            {
                state = value;
                if (value && group)
                {
                    foreach (var other in group.Toggles().Where(t => t != this))
                    {
                        other.state = false;
                    }
                }
            }
        }

        /// <summary>
        /// Same as setting isOn here, because this stub has no onValueChanged.
        /// </summary>
        public void SetIsOnWithoutNotify(bool value) => isOn = value;
    }

    public class ToggleGroup : Behaviour
    {
        internal IEnumerable<Toggle> Toggles() => Object.live.Values.OfType<Toggle>().Where(t => t.group == this);
        public IEnumerable<Toggle> ActiveToggles() => Toggles().Where(t => t.isOn).ToList();
    }
}
