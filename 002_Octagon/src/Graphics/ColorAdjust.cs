/*
 * Recolors an RGB vector by converting it to HSV, optionally replacing hue and saturation, and
 * converting back. A negative h or s keeps the source component. The diffuse variant also sets
 * brightness to v, while the emissive variant keeps the source brightness. src is copied into dest
 * first, so the caller's color is not changed. Components are expected in 0–1, and hue is handled
 * as a fraction of a full turn in [0, 1).
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace OctagonLibrary.Graphics
{
    public static class ColorAdjust
    {
        /// <summary>
        /// HSV調整した拡散光色を取得します
        /// </summary>
        /// <param name="src">元色</param>
        /// <param name="h">色相</param>
        /// <param name="s">彩度</param>
        /// <param name="v">明度</param>
        /// <returns>大本+調整色をかけた色</returns>
        public static Vector3 ConvertDiffuseRGBtoHSV(ref Vector3 src, float h, float s, float v)
        {
            Vector3 src_hsv = new Vector3();
            Vector3 dest = src;
            // The helper takes its output first and its RGB input second; dest is reused later as
            // the output of the reverse conversion.
            RGBtoHSV(ref src_hsv, ref dest);

            //色相が設定されているなら代入
            if (0.0f <= h)
                src_hsv.X = h;

            //彩度が設定されているなら代入
            if (0.0f <= s)
                src_hsv.Y = s;

            // Brightness is always replaced here, so the source brightness is lost; for example, v
            // = 0.5 gives a result whose largest channel is 0.5.
            src_hsv.Z = 1.0f * v;

            //RGBに戻す
            HSVtoRGB(ref dest, ref src_hsv);

            return dest;
        }

        /// <summary>
        /// HSV調整した放射光色を取得します
        /// </summary>
        /// <param name="src">元色</param>
        /// <param name="h">色相</param>
        /// <param name="s">彩度</param>
        /// <param name="v">明度</param>
        /// <returns>大本+調整色をかけた色</returns>
        public static Vector3 ConvertEmissiveRGBtoHSV(ref Vector3 src, float h, float s, float v)
        {
            Vector3 src_hsv = new Vector3();
            Vector3 dest = src;
            // Only hue and saturation can change here; Z keeps the source brightness.
            RGBtoHSV(ref src_hsv, ref dest);

            //色相が設定されているなら代入
            if (0.0f <= h)
                src_hsv.X = h;

            //彩度が設定されているなら代入
            if (0.0f <= s)
                src_hsv.Y = s;

            //RGBに戻す
            HSVtoRGB(ref dest, ref src_hsv);

            return dest;
        }

        //RGB表現の色を、HSV表現の色に変換する
        private static void RGBtoHSV(ref Vector3 hsv, ref Vector3 rgb)
        {
            float max, min, delta, h, s, v;
            max = MathHelper.Max(rgb.X, MathHelper.Max(rgb.Y, rgb.Z));
            min = MathHelper.Min(rgb.X, MathHelper.Min(rgb.Y, rgb.Z));
            delta = max - min;
            v = max;
            // The threshold avoids dividing by zero for black, which gets saturation 0.
            s = max > 1e-06f ? delta / max : 0.0f;

            // Grey has no hue, so it is set to 0; otherwise the max channel picks the sector base
            // 0, 2 or 4, and the offset lies between −1 and 1.
            if (delta <= 0.0f)
                h = 0.0f;
            else if (rgb.X == max)
                h = (rgb.Y - rgb.Z) / delta;
            else if (rgb.Y == max)
                h = 2.0f + (rgb.Z - rgb.X) / delta;
            else
                h = 4.0f + (rgb.X - rgb.Y) / delta;

            // Sector units become a turn fraction; e.g. (1, 0.5, 0) gives 0.5 / 6 ≈ 0.083, while
            // (1, 0, 0.5) gives −0.5 / 6 ≈ −0.083.
            h /= 6.0f;

            // The C# remainder keeps the sign, so a negative hue needs the +1; −0.083 becomes ≈
            // 0.917.
            h = h % 1.0f;
            if (h < 0)
                h++;

            hsv.X = h;
            hsv.Y = s;
            hsv.Z = v;
        }

        //HSV表現の色を、RGB表現の色に変換する
        private static void HSVtoRGB(ref Vector3 rgb, ref Vector3 hsv)
        {
            float h, s, v;
            h = hsv.X;
            s = hsv.Y;
            v = hsv.Z;

            // With no saturation all channels equal v, and hue is irrelevant.
            if (s < 1e-06f)
            {
                rgb.X = rgb.Y = rgb.Z = v;
                return;
            }

            h %= 1.0f;
            if (h < 0)
                h++;
            // After wrapping, the hue becomes a position in 0–6, whose whole part picks one of six
            // sectors.
            h *= 6.0f;

            float i, f, p, q, t;
            // f is the position within the sector; p, q and t are the low, falling and rising
            // channel levels. For h ≈ 0.083, s = v = 1, i = 0 and f = 0.5, giving (1, 0.5, 0),
            // which round-trips the earlier example.
            i = (float)Math.Floor(h);
            f = h - i;
            p = v * (1.0f - s);
            q = v * (1.0f - (s * f));
            t = v * (1.0f - (s * (1.0f - f)));

            if (i < 1.0f)
            {
                rgb.X = v;
                rgb.Y = t;
                rgb.Z = p;
                return;
            }
            if (i < 2.0f)
            {
                rgb.X = q;
                rgb.Y = v;
                rgb.Z = p;
                return;
            }
            if (i < 3.0f)
            {
                rgb.X = p;
                rgb.Y = v;
                rgb.Z = t;
                return;
            }
            if (i < 4.0f)
            {
                rgb.X = p;
                rgb.Y = q;
                rgb.Z = v;
                return;
            }
            if (i < 5.0f)
            {
                rgb.X = t;
                rgb.Y = p;
                rgb.Z = v;
                return;
            }
            // Only sector 5 reaches this point, between magenta and red.
            rgb.X = v;
            rgb.Y = p;
            rgb.Z = q;
        }
    }
}
