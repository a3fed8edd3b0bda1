/*
 * Easing curves for tweens: each static function maps elapsed time t, from 0 to duration d, to a
 * value that starts at b and moves toward b + c. In variants start slowly and Out variants end
 * slowly. InOut variants run the In shape on the first half and a mirrored shape on the second,
 * and OutIn variants call the Out function on the first half and the In function on the second,
 * each with half the change. No state is kept between calls.
 */
using UnityEngine;

namespace library.util
{
    public class Equations
    {
        /** 
     * t: time, b: start value, c: change in value, d: duration 
     */
        public static float easeNone(float t, float b, float c, float d)
        {
            // Linear: with t = 1, b = 10, c = 20, d = 4 the result is 20 * 1 / 4 + 10 = 15. A d of
            // zero gives an infinite or NaN float rather than an exception.
            return c * t / d + b;
        }

        public static float easeInQuad(float t, float b, float c, float d)
        {
            // C# evaluates operands left to right, so t /= d runs before the second t is read and
            // both factors are the normalised time: t = 2, d = 4, c = 100, b = 0 gives 100 * 0.5 *
            // 0.5 = 25.
            return c * (t /= d) * t + b;
        }
        public static float easeOutQuad(float t, float b, float c, float d)
        {
            // With the same inputs, -100 * 0.5 * (0.5 - 2) = 75, so the value moves fast first and
            // slows toward b + c.
            return -c * (t /= d) * (t - 2) + b;
        }
        public static float easeInOutQuad(float t, float b, float c, float d)
        {
            // Dividing by d / 2 measures t in half-durations, so t < 1 means the first half. With
            // d = 4, c = 100, b = 0, t = 1 becomes 0.5 and returns 50 * 0.25 = 12.5.
            if ((t /= d / 2) < 1)
            {
                return c / 2 * t * t + b;
            }
            // The pre-decrement moves t into 0..1 for the second half: t = 3 becomes 1.5, then
            // 0.5, giving -50 * (0.5 * -1.5 - 1) = 87.5, the mirror of 12.5.
            return -c / 2 * ((--t) * (t - 2) - 1) + b;
        }
        public static float easeOutInQuad(float t, float b, float c, float d)
        {
            if (t < d / 2)
            {
                return easeOutQuad(t * 2, b, c / 2, d);
            }
            // Doubling t makes each half cover the whole of d; the second half starts from b + c /
            // 2, where the first half ended, so the pieces join at the midpoint.
            return easeInQuad((t * 2) - d, b + c / 2, c / 2, d);
        }
        public static float easeInCubic(float t, float b, float c, float d)
        {
            return c * (t /= d) * t * t + b;
        }
        public static float easeOutCubic(float t, float b, float c, float d)
        {
            // Shifting t to t / d - 1 puts it in -1..0: at t = 0 the cube is -1 and the result is
            // b, at t = d it is 0 and the result is b + c.
            return c * ((t = t / d - 1) * t * t + 1) + b;
        }
        public static float easeInOutCubic(float t, float b, float c, float d)
        {
            if ((t /= d / 2) < 1)
            {
                return c / 2 * t * t * t + b;
            }
            return c / 2 * ((t -= 2) * t * t + 2) + b;
        }
        public static float easeOutInCubic(float t, float b, float c, float d)
        {
            if (t < d / 2)
            {
                return easeOutCubic(t * 2, b, c / 2, d);
            }
            return easeInCubic((t * 2) - d, b + c / 2, c / 2, d);
        }
        public static float easeInQuart(float t, float b, float c, float d)
        {
            return c * (t /= d) * t * t * t + b;
        }
        public static float easeOutQuart(float t, float b, float c, float d)
        {
            return -c * ((t = t / d - 1) * t * t * t - 1) + b;
        }
        public static float easeInOutQuart(float t, float b, float c, float d)
        {
            if ((t /= d / 2) < 1)
            {
                return c / 2 * t * t * t * t + b;
            }
            return -c / 2 * ((t -= 2) * t * t * t - 2) + b;
        }
        public static float easeOutInQuart(float t, float b, float c, float d)
        {
            if (t < d / 2)
            {
                return easeOutQuart(t * 2, b, c / 2, d);
            }
            return easeInQuart((t * 2) - d, b + c / 2, c / 2, d);
        }
        public static float easeInQuint(float t, float b, float c, float d)
        {
            return c * (t /= d) * t * t * t * t + b;
        }
        public static float easeOutQuint(float t, float b, float c, float d)
        {
            return c * ((t = t / d - 1) * t * t * t * t + 1) + b;
        }
        public static float easeInOutQuint(float t, float b, float c, float d)
        {
            if ((t /= d / 2) < 1)
            {
                return c / 2 * t * t * t * t * t + b;
            }
            return c / 2 * ((t -= 2) * t * t * t * t + 2) + b;
        }
        public static float easeOutInQuint(float t, float b, float c, float d)
        {
            if (t < d / 2)
            {
                return easeOutQuint(t * 2, b, c / 2, d);
            }
            return easeInQuint((t * 2) - d, b + c / 2, c / 2, d);
        }
        public static float easeInSine(float t, float b, float c, float d)
        {
            // At t = 0 the cosine is 1 and the result is b; at t = d it is 0 and the result is b +
            // c.
            return -c * Mathf.Cos(t / d * (Mathf.PI / 2)) + c + b;
        }
        public static float easeOutSine(float t, float b, float c, float d)
        {
            return c * Mathf.Sin(t / d * (Mathf.PI / 2)) + b;
        }
        public static float easeInOutSine(float t, float b, float c, float d)
        {
            return -c / 2 * (Mathf.Cos(Mathf.PI * t / d) - 1) + b;
        }
        public static float easeOutInSine(float t, float b, float c, float d)
        {
            if (t < d / 2)
            {
                return easeOutSine(t * 2, b, c / 2, d);
            }
            return easeInSine((t * 2) - d, b + c / 2, c / 2, d);
        }
        public static float easeInExpo(float t, float b, float c, float d)
        {
            // t == 0 returns b exactly; elsewhere subtracting c * 0.001 offsets the curve, so at t
            // = d the result is b + 0.999 * c.
            return (t == 0) ? b : c * Mathf.Pow(2, 10 * (t / d - 1)) + b - c * 0.001f;
        }
        public static float easeOutExpo(float t, float b, float c, float d)
        {
            // t == d returns b + c exactly; at t = 0 the bracket is -1 + 1 = 0, so the result is
            // b.
            return (t == d) ? b + c : c * 1.001f * (-Mathf.Pow(2, -10 * t / d) + 1) + b;
        }
        public static float easeInOutExpo(float t, float b, float c, float d)
        {
            if (t == 0)
            {
                return b;
            }
            if (t == d)
            {
                return b + c;
            }
            // Both end points are tested before t is rescaled here, since after t /= d / 2 they
            // could no longer be compared with 0 and d.
            if ((t /= d / 2) < 1)
            {
                return c / 2 * Mathf.Pow(2, 10 * (t - 1)) + b - c * 0.0005f;
            }
            return c / 2 * 1.0005f * (-Mathf.Pow(2, -10 * --t) + 2) + b;
        }
        public static float easeOutInExpo(float t, float b, float c, float d)
        {
            if (t < d / 2)
            {
                return easeOutExpo(t * 2, b, c / 2, d);
            }
            return easeInExpo((t * 2) - d, b + c / 2, c / 2, d);
        }
        public static float easeInCirc(float t, float b, float c, float d)
        {
            // Mathf.Sqrt of a negative number is NaN, so a t outside 0..d yields NaN here and in
            // the other square-root curves.
            return -c * (Mathf.Sqrt(1 - (t /= d) * t) - 1) + b;
        }
        public static float easeOutCirc(float t, float b, float c, float d)
        {
            return c * Mathf.Sqrt(1 - (t = t / d - 1) * t) + b;
        }
        public static float easeInOutCirc(float t, float b, float c, float d)
        {
            if ((t /= d / 2) < 1)
            {
                return -c / 2 * (Mathf.Sqrt(1 - t * t) - 1) + b;
            }
            return c / 2 * (Mathf.Sqrt(1 - (t -= 2) * t) + 1) + b;
        }
        public static float easeOutInCirc(float t, float b, float c, float d)
        {
            if (t < d / 2)
            {
                return easeOutCirc(t * 2, b, c / 2, d);
            }
            return easeInCirc((t * 2) - d, b + c / 2, c / 2, d);
        }
        public static float easeInElastic(float t, float b, float c, float d, object p_params)
        {
            return -c * (Mathf.Sqrt(1 - (t /= d) * t) - 1) + b;
        }
        public static float easeOutElastic(float t, float b, float c, float d, object p_params)
        {
            return c * Mathf.Sqrt(1 - (t = t / d - 1) * t) + b;
        }
        public static float easeInOutElastic(float t, float b, float c, float d)
        {
            if ((t /= d / 2) < 1)
            {
                return -c / 2 * (Mathf.Sqrt(1 - t * t) - 1) + b;
            }
            return c / 2 * (Mathf.Sqrt(1 - (t -= 2) * t) + 1) + b;
        }
        public static float easeOutInElastic(float t, float b, float c, float d, object p_params)
        {
            if (t < d / 2)
            {
                return easeOutElastic(t * 2, b, c / 2, d, p_params);
            }
            return easeInElastic((t * 2) - d, b + c / 2, c / 2, d, p_params);
        }
        public static float easeInBack(float t, float b, float c, float d, float overshoot)
        {
            // overshoot sets how far the value dips below b before rising: with overshoot = 1 and
            // t / d = 0.25, 0.0625 * (2 * 0.25 - 1) gives b - 0.03125 * c; overshoot = 0 reduces
            // it to a cubic.
            return c * (t /= d) * t * ((overshoot + 1) * t - overshoot) + b;
        }
        public static float easeOutBack(float t, float b, float c, float d, float overshoot)
        {
            return c * ((t = t / d - 1) * t * ((overshoot + 1) * t + overshoot) + 1) + b;
        }
        public static float easeInBounce(float t, float b, float c, float d)
        {
            // Plays easeOutBounce backwards in time and flips it: at t = 0 the inner call is at d
            // and returns c, so the result is b.
            return c - easeOutBounce(d - t, 0, c, d) + b;
        }
        public static float easeOutBounce(float t, float b, float c, float d)
        {
            // Four parabola pieces split at t / d = 1 / 2.75, 2 / 2.75 and 2.5 / 2.75. In the
            // first, t / d = 0.2 gives 7.5625 * 0.04 = 0.3025 times c above b.
            if ((t /= d) < (1 / 2.75f))
            {
                return c * (7.5625f * t * t) + b;
            }
            else if (t < (2 / 2.75f))
            {
                return c * (7.5625f * (t -= (1.5f / 2.75f)) * t + .75f) + b;
            }
            else if (t < (2.5 / 2.75))
            {
                return c * (7.5625f * (t -= (2.25f / 2.75f)) * t + .9375f) + b;
            }
            else
            {
                // At t = d, t becomes 1 - 2.625 / 2.75, about 0.0455, whose square times 7.5625 is
                // 0.015625; adding 0.984375 gives exactly b + c.
                return c * (7.5625f * (t -= (2.625f / 2.75f)) * t + .984375f) + b;
            }
        }
        public static float easeInOutBounce(float t, float b, float c, float d)
        {
            if (t < d / 2)
            {
                // Each half runs a full bounce on doubled time with start 0, then halves it;
                // adding b here, and b + c / 2 in the second half, joins the pieces at the
                // midpoint.
                return easeInBounce(t * 2, 0, c, d) * .5f + b;
            }
            return easeOutBounce(t * 2 - d, 0, c, d) * .5f + c * .5f + b;
        }
        public static float easeOutInBounce(float t, float b, float c, float d)
        {
            if (t < d / 2)
            {
                return easeOutBounce(t * 2, b, c / 2, d);
            }
            return easeInBounce((t * 2) - d, b + c / 2, c / 2, d) * 1;
        }



    }
}
