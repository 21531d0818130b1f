// Stand-in for Unity's Post Processing Stack v2, not the package itself: holds the effect settings.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile profile;
    }

    public class PostProcessProfile : Object
    {
        readonly List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T GetSetting<T>() where T : PostProcessEffectSettings => settings.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Unlike the package, which throws when the profile already holds that effect, this stub
        /// adds a duplicate.
        /// </summary>
        public T AddSettings<T>() where T : PostProcessEffectSettings, new()
        {
            var s = new T();
            settings.Add(s);
            return s;
        }
    }

    public class PostProcessEffectSettings : Object
    {
    }

    public class ParameterOverride<T>
    {
        public T value;
    }

    public class Bloom : PostProcessEffectSettings
    {
        public ParameterOverride<float> intensity = new ParameterOverride<float>();
    }

    public enum Tonemapper
    {
        None, ACES
    }

    public class ColorGrading : PostProcessEffectSettings
    {
        public ParameterOverride<Tonemapper> tonemapper = new ParameterOverride<Tonemapper>();
    }
}
