// Stand-in for Prime31's GoKitLiteEasing: Robert Penner's easing equations as Func<elapsed, duration, eased 0..1>.
using System;

namespace Prime31.GoKitLite
{
    public static class GoKitLiteEasing
    {
        public static class Linear
        {
            public static float EaseNone(float t, float d) => t / d;
        }

        public static class Quadratic
        {
            public static float EaseIn(float t, float d) => (t /= d) * t;
            public static float EaseOut(float t, float d) => -(t /= d) * (t - 2f);
            public static float EaseInOut(float t, float d) => (t /= d / 2f) < 1f ? 0.5f * t * t : -0.5f * ((--t) * (t - 2f) - 1f);
        }

        public static class Cubic
        {
            public static float EaseIn(float t, float d) => (t /= d) * t * t;
            public static float EaseOut(float t, float d) => (t = t / d - 1f) * t * t + 1f;
            public static float EaseInOut(float t, float d) => (t /= d / 2f) < 1f ? 0.5f * t * t * t : 0.5f * ((t -= 2f) * t * t + 2f);
        }

        public static class Quartic
        {
            public static float EaseInOut(float t, float d) => (t /= d / 2f) < 1f ? 0.5f * t * t * t * t : -0.5f * ((t -= 2f) * t * t * t - 2f);
        }

        public static class Quintic
        {
            public static float EaseIn(float t, float d) => (t /= d) * t * t * t * t;
            public static float EaseOut(float t, float d) => (t = t / d - 1f) * t * t * t * t + 1f;
            public static float EaseInOut(float t, float d) => (t /= d / 2f) < 1f ? 0.5f * t * t * t * t * t : 0.5f * ((t -= 2f) * t * t * t * t + 2f);
        }

        public static class Sinusoidal
        {
            public static float EaseInOut(float t, float d) => -0.5f * ((float)Math.Cos(Math.PI * t / d) - 1f);
        }

        public static class Exponential
        {
            public static float EaseOut(float t, float d) => t >= d ? 1f : 1f - (float)Math.Pow(2, -10 * t / d);
        }

        public static class Back
        {
            const float s = 1.70158f;
            public static float EaseIn(float t, float d) => (t /= d) * t * ((s + 1f) * t - s);
            public static float EaseOut(float t, float d) => (t = t / d - 1f) * t * ((s + 1f) * t + s) + 1f;
        }

        public static class Elastic
        {
            public static float EaseOut(float t, float d)
            {
                if (t <= 0f) return 0f;
                if ((t /= d) >= 1f) return 1f;
                float p = d * 0.3f, s = p / 4f;
                return (float)(Math.Pow(2, -10 * t) * Math.Sin((t * d - s) * (2 * Math.PI) / p)) + 1f;
            }

            public static float EaseInOut(float t, float d)
            {
                if (t <= 0f) return 0f;
                if ((t /= d / 2f) >= 2f) return 1f;
                float p = d * (0.3f * 1.5f), s = p / 4f;
                if (t < 1f) return (float)(-0.5 * Math.Pow(2, 10 * (t -= 1f)) * Math.Sin((t * d - s) * (2 * Math.PI) / p));
                return (float)(Math.Pow(2, -10 * (t -= 1f)) * Math.Sin((t * d - s) * (2 * Math.PI) / p) * 0.5) + 1f;
            }
        }
    }
}
