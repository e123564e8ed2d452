/*
 * Holds a current MITNumberValue between a min and a max, and derives fractions from them. percent
 * places current within min..max, percentZero measures it against 0..max, and SetPercent works the
 * other way. minimum and peaked test the bounds. Values are not limited when assigned, so current
 * can lie outside the range and the fractions can fall below 0 or above 1. Constructors that take
 * MITNumberValue store Clone() of their arguments rather than the arguments themselves.
 */
using System;
using UnityEngine;

[Serializable]
public class MITClampedNumber
{
    public MITNumberValue min = new MITNumberValue();
    public MITNumberValue current = new MITNumberValue();
    public MITNumberValue max = new MITNumberValue();

    /// <summary>
    /// Get position of current between min and max values.
    /// </summary>
    public float percent
    {
        get
        {
            if (max != min)
            {
                double minValue = min.Value;
                double maxValue = max.Value;
                // E.g. min 10, max 20 and current 15 give 0.5. Bounds that compare equal return 0
                // instead of dividing by zero.
                return (float)((current.Value - minValue) / (maxValue - minValue));
            }
            return 0;
        }
    }
    public double percentZero
    {
        get
        {
            if (max > MITNumberValue.Zero)
            {
                // E.g. max 200 and current 50 give 0.25, whatever min is. A max of zero or below
                // returns 0.
                return (current.Value - 0) / (max.Value - 0);
            }
            return 0;
        }
    }

    public void SetPercent(double perc)
    {
        double minValue = min.Value;
        // E.g. min 10, max 20 and perc 0.3 set current to 13. perc is not limited to 0..1.
        current.Value = minValue + (max.Value - minValue) * perc;
    }

    /// <summary>
    /// Returns true if minimum value has been reached or exceeded.
    /// </summary>
    public bool minimum
    {
        get
        {
            return (min >= current);
        }
    }

    /// <summary>
    /// Returns true if the maximum value has been reached or exceeded.
    /// </summary>
    public bool peaked
    {
        get
        {
            return (max <= current);
        }
    }

    public MITClampedNumber() { min = MITNumberValue.Zero; current = MITNumberValue.Zero; max = MITNumberValue.Zero; }
    /// <summary>
    /// Sets current.Value on the instance made by the field initializer, then gives max a Clone()
    /// of it, so min is 0 and current equals max.
    /// </summary>
    public MITClampedNumber(float _value) { min = MITNumberValue.Zero; current.Value = _value; max = current.Clone(); }
    public MITClampedNumber(MITNumberValue _value) { min = MITNumberValue.Zero; current = _value.Clone(); max = _value.Clone(); }
    public MITClampedNumber(MITNumberValue _current, MITNumberValue _max) { min = MITNumberValue.Zero; current = _current.Clone(); max = _max.Clone(); }
    /// <summary>
    /// Writes into the instances made by the field initializers rather than replacing them.
    /// </summary>
    public MITClampedNumber(double _min, double _current, double _max) { min.Value = _min; current.Value = _current; max.Value = _max; }
    public MITClampedNumber(MITNumberValue _min, MITNumberValue _current, MITNumberValue _max) { min = _min.Clone(); current = _current.Clone(); max = _max.Clone(); }
    public static MITClampedNumber zero { get { return new MITClampedNumber(); } }

    public MITClampedNumber Clone()
    {
        // The called constructor stores Clone() of each value rather than this object's fields.
        return new MITClampedNumber(this.min, this.current, this.max);
    }


    /// <summary>
    /// Set value to max
    /// </summary>
    public void Refresh()
    {
        // current gets a Clone() of max rather than the max object itself; Reset does the same
        // with min.
        current = max.Clone();
    }

    public void Reset()
    {
        current = min.Clone();
    }

    /// <summary>
    /// Round min, current and max to integers
    /// </summary>
    public void ToInt()
    {
        // Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes 4.
        min.Value = Math.Round(min.Value);
        current.Value = Math.Round(current.Value);
        max.Value = Math.Round(max.Value);
    }

    public override string ToString()
    {
        return (current.ToString() + " | " + max.ToString());
    }
}
