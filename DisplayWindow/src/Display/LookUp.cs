/*
 * Builds a 256-entry grey-value lookup table, ConvertGrey, from three stages: a basic brightness
 * offset, a power-law contrast curve around a contrast base, and a brightness offset. Each setter
 * clamps its value into range and then rebuilds the whole table, so ConvertGrey follows the last
 * setter call. The byte methods each apply one stage and clamp to 0..255. The double methods are
 * chained without clamping inside RefreshGreyLookUp, which clamps only the final value.
 */
using System;

namespace Display
{
    public class LookUp
    {
        private const int CNT_COLORS_BPP_8 = 256;

        private const double DEFAULT_BRIGHTNESS_D = 0.0;
        private const double DEFAULT_CONTRAST_D = 0.0;
        private const double DEFAULT_CONTRASTBASE = 128.0;

        private const double MAX_GREYVALUE = 255.0;
        private const double MAX_GREYVALUE_D = 255.0;

        private const double MIN_BRIGHTNESS = -1.0;
        private const double MAX_BRIGHTNESS = 1.0;

        private const double MIN_CONTRASTBASE = 1.0;
        private const double MAX_CONTRASTBASE = 254.0;

        private const double MIN_CONTRAST = -1.0;
        private const double MAX_CONTRAST = 1.0;

        /// <summary>
        /// This field is public, so a direct write skips the -1..1 clamp and does not rebuild
        /// ConvertGrey.
        /// </summary>
        public double m_dBrightness;
        private double m_dBasicBrightness;
        /// <summary>
        /// This field is public, so a direct write skips the -1..1 clamp and does not rebuild
        /// ConvertGrey.
        /// </summary>
        public double m_dContrast;
        private byte m_ContrastBase;

        /// <summary>
        /// Indexed by input grey value. RefreshGreyLookUp refills the same array in place, so
        /// anyone holding this reference sees each rebuild.
        /// </summary>
        public byte[] ConvertGrey;

        /// <summary>
        /// The fields are set before the table is filled because RefreshGreyLookUp reads all four
        /// of them. At the defaults the table is the identity: entry i equals i.
        /// </summary>
        public LookUp()
        {
            this.m_dBrightness = DEFAULT_BRIGHTNESS_D;
            this.m_dBasicBrightness = DEFAULT_BRIGHTNESS_D;
            this.m_ContrastBase = Convert.ToByte(DEFAULT_CONTRASTBASE);
            this.m_dContrast = DEFAULT_CONTRAST_D;

            ConvertGrey = new Byte[CNT_COLORS_BPP_8];

            RefreshGreyLookUp();
        }
      
        /// <summary>
        /// Returns false only when brightness and contrast are both exactly zero. Basic brightness
        /// and contrast base are not checked.
        /// </summary>
        public bool valuesUpdated()
        {

            if (this.m_dBrightness == 0 && this.m_dContrast == 0)
            {
                return false;
            }

            return true;
        }

        public byte Brightness(byte Source)
        {
            // The offset is a fraction of 255, rounded to an int. For example, 0.2 gives 51, so
            // source 220 becomes 271 and is clamped to 255.
            long lTermSource = Source + Convert.ToInt32(this.m_dBrightness * MAX_GREYVALUE);

            if (lTermSource < 0)
            {
                return 0;
            }
            else if (lTermSource > MAX_GREYVALUE_D)
            {
                return Convert.ToByte(MAX_GREYVALUE_D);
            }

            return Convert.ToByte(lTermSource);
        }

        public byte BasicBrightness(byte Source)
        {
            long lTermSource = Source + Convert.ToInt32(this.m_dBasicBrightness * MAX_GREYVALUE);

            if (lTermSource < 0)
            {
                return 0;
            }
            else if (lTermSource > MAX_GREYVALUE_D)
            {
                return Convert.ToByte(MAX_GREYVALUE_D);
            }

            return Convert.ToByte(lTermSource);
        }

        public byte Contrast(byte Source)
        {
            long lTermSource = Source - this.m_ContrastBase;
            long lTermGrz = 0;
            long lTermResult = 0;

            // A source equal to the base skips the power step. At full contrast it goes to 0 or
            // 255, split at the fixed value 128 rather than at the current base; otherwise it
            // stays at the base.
            if (lTermSource == 0)
            {
                if (this.m_dContrast >= 1.0)
                {
                    if (Source >= DEFAULT_CONTRASTBASE)
                    {
                        return Convert.ToByte(MAX_GREYVALUE);
                    }
                    else
                    {
                        return (0);
                    }
                }
                else
                {
                    return this.m_ContrastBase;
                }
            }

            lTermGrz = (lTermSource >= 0) ? 1 : (-1);
            // The exponent is contrast + 1, ranging 0..2. At 1 the distance from the base is kept
            // (identity), at 2 it is squared, and at 0 every distance becomes 1. Example with base
            // 128 and contrast 0.5: source 138 gives 10^1.5 = 31.62, rounded to 32, so the result
            // is 160.
            lTermResult = this.m_ContrastBase + ((lTermGrz) * Convert.ToInt32(Math.Pow(Math.Abs(lTermSource), this.m_dContrast - MIN_CONTRAST)));

            if (lTermResult < 0)
            {
                return 0;
            }
            else if (lTermResult > MAX_GREYVALUE_D)
            {
                return Convert.ToByte(MAX_GREYVALUE_D);
            }

            return Convert.ToByte(lTermResult);
        }

        public double BrightnessD(double Source)
        {
            return Source + this.m_dBrightness * MAX_GREYVALUE;

        }

        private double BasicBrightnessD(double Source)
        {
            return Source + this.m_dBasicBrightness * MAX_GREYVALUE;

        }

        public double ContrastD(double Source)
        {
            double lTermSource = Source - this.m_ContrastBase;
            double lTermGrz = (lTermSource >= 0) ? 1 : (-1);
            // This is the same curve as Contrast, but it has no special case for a zero distance
            // and no clamping, and the power term is still rounded to an int. When the exponent is
            // 0, a source at the base yields base + 1, because Math.Pow(0, 0) is 1.
            return this.m_ContrastBase + ((lTermGrz) * Convert.ToInt32(Math.Pow(lTermGrz * lTermSource, this.m_dContrast - MIN_CONTRAST)));
        }
        public double GetBrightness()
        {
            return this.m_dBrightness;
        }

        /// <summary>
        /// Each setter clamps its input and then rebuilds all 256 entries.
        /// </summary>
        public void SetBrightness(double dBrightness)
        {
            if (dBrightness < MIN_BRIGHTNESS)
            {
                this.m_dBrightness = MIN_BRIGHTNESS;
            }
            else if (dBrightness > MAX_BRIGHTNESS)
            {
                this.m_dBrightness = MAX_BRIGHTNESS;
            }
            else
            {
                this.m_dBrightness = dBrightness;
            }

            RefreshGreyLookUp();
        }

        public double GetBasicBrightness()
        {
            return this.m_dBasicBrightness;
        }

        public void SetBasicBrightness(double dBasicBrightness)
        {
            if (dBasicBrightness < MIN_BRIGHTNESS)
            {
                this.m_dBasicBrightness = MIN_BRIGHTNESS;
            }
            else if (dBasicBrightness > MAX_BRIGHTNESS)
            {
                this.m_dBasicBrightness = MAX_BRIGHTNESS;
            }
            else
            {
                this.m_dBasicBrightness = dBasicBrightness;
            }

            RefreshGreyLookUp();
        }

        public double GetContrast()
        {
            return this.m_dContrast;
        }

        public void SetContrast(double dContrast)
        {
            if (dContrast < MIN_CONTRAST)
            {
                this.m_dContrast = MIN_CONTRAST;
            }
            else if (dContrast > MAX_CONTRAST)
            {
                this.m_dContrast = MAX_CONTRAST;
            }
            else
            {
                this.m_dContrast = dContrast;
            }

            RefreshGreyLookUp();
        }

        public byte GetContrastBase()
        {
            return this.m_ContrastBase;
        }

        /// <summary>
        /// The base is clamped to 1..254, so 0 becomes 1 and 255 becomes 254.
        /// </summary>
        public void SetContrastBase(byte Base)
        {
            if (Base < MIN_CONTRASTBASE)
            {
                this.m_ContrastBase = Convert.ToByte(MIN_CONTRASTBASE);
            }
            else if (Base > MAX_CONTRASTBASE)
            {
                this.m_ContrastBase = Convert.ToByte(MAX_CONTRASTBASE);
            }
            else
            {
                this.m_ContrastBase = Base;
            }

            RefreshGreyLookUp();
        }

        public void RefreshGreyLookUp()
        {
            for (int iLoop = 0; iLoop < CNT_COLORS_BPP_8; iLoop++)
            {
                // The stages run in this order: basic brightness, then contrast, then brightness.
                // Intermediate values are not clamped; for example, a basic brightness of 1 lets
                // index 200 reach 455 before the contrast step.
                double lTerm = BrightnessD(ContrastD(BasicBrightnessD(iLoop)));

                // Only the final value is clamped. Convert.ToByte rounds the double to the nearest
                // integer, with ties going to the even value.
                if (lTerm > MAX_GREYVALUE_D)
                {
                    ConvertGrey[iLoop] = Convert.ToByte(MAX_GREYVALUE_D);
                }
                else if (lTerm < 0)
                {
                    ConvertGrey[iLoop] = Convert.ToByte(0);
                }
                else
                {
                    ConvertGrey[iLoop] = Convert.ToByte(lTerm);
                }
            }
        }

    }
}
