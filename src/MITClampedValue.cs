//Модель значения с минимальным и максимальным значениями

using UnityEngine;

/// <summary>
/// Holds a value with lower and upper bounds; nothing here clamps current, so it can sit outside
/// min..max.
/// </summary>
[System.Serializable]
public class MITClampedValue
{
    public float min;
    public float current;
    public float max;

    /// <summary>
    /// Процент заполнения значения
    /// </summary>
    public float percent {
        get
        {
            // Guards the division when the range is empty; min 0, current 5, max 10 gives 0.5.
            if (max != min)
                return (current - min) / (max - min);

            return 0;
        }
    }

    public float percentZero
    {
        get
        {
            // Measures against zero rather than min; min 2, current 5, max 10 gives 0.5 here but
            // 0.375 from percent.
            if (max > 0) return current / max;
            return 0;
        }
    }

    /// <summary>
    /// Устанавливает значение заполнения
    /// </summary>
    public void SetPercent(float perc)
    {
        // perc is not clamped, so 1.5 on min 0, max 10 sets current to 15.
        current = min + (max - min) * perc;
    }

    /// <summary>
    /// Достигло ли минимального значения
    /// </summary>
    public bool minimum
    {
        get { return min >= current; }
    }

    /// <summary>
    /// Достигло ли максимального значения
    /// </summary>
    public bool peaked
    {
        get { return max <= current; }
    }

    /// <summary>
    /// The default starts full: min 0, current 1, max 1.
    /// </summary>
    public MITClampedValue()
    {
        min = 0;
        current = 1;
        max = 1;
    }

    /// <summary>
    /// Конструктор с начальным значением
    /// </summary>
    /// <param name="_value">Значение</param>
    public MITClampedValue(float _value)
    {
        min = 0;
        current = _value;
        max = _value;
    }

    /// <summary>
    /// Конструктор с начальным значением
    /// </summary>
    /// <param name="_current">Значение</param>
    /// <param name="_max">Максимальное значение</param>
    public MITClampedValue(float _current, float _max)
    {
        min = 0;
        current = _current;
        max = _max;
    }

    /// <summary>
    /// Конструктор с начальным значением
    /// </summary>
    /// <param name="_min">Минимальное значение</param>
    /// <param name="_current">Значение</param>
    /// <param name="_max">Максимальное значение</param>
    public MITClampedValue(float _min, float _current, float _max)
    {
        min = _min;
        current = _current;
        max = _max;
    }

    /// <summary>
    /// Нулевое значение
    /// </summary>
    public static MITClampedValue zero {
        get
        {
            return new MITClampedValue(0);
        }
    }

    /// <summary>
    /// Возвращает копию модели
    /// </summary>
    public MITClampedValue Clone()
    {
        return new MITClampedValue(min, current, max);
    }

    /// <summary>
    /// Устанавливает максимальное значение
    /// </summary>
    public void Refresh()
    {
        current = max;
    }

    /// <summary>
    /// Устанавливает минимальное значение
    /// </summary>
    public void Reset()
    {
        current = min;
    }

    /// <summary>
    /// Рандомное значение в границах min и max
    /// </summary>
    public float RandomValue()
    {
        // The float overload of Unity's Random.Range, so both ends can be returned.
        return Random.Range(min, max);
    }

    public static MITClampedValue operator +(MITClampedValue _value1, MITClampedValue _value2)
    {
        return new MITClampedValue(_value1.min + _value2.min, _value1.current + _value2.current, _value1.max + _value2.max);
    }

    public static MITClampedValue operator *(MITClampedValue _value1, float _value2)
    {
        return new MITClampedValue(_value1.min * _value2, _value1.current * _value2, _value1.max * _value2);
    }

    public static MITClampedValue operator /(MITClampedValue _value1, float _value2)
    {
        return new MITClampedValue(_value1.min / _value2, _value1.current / _value2, _value1.max / _value2);
    }

    public static MITClampedValue operator -(MITClampedValue _value1, MITClampedValue _value2)
    {
        return new MITClampedValue(_value1.min - _value2.min, _value1.current - _value2.current, _value1.max - _value2.max);
    }

    /// <summary>
    /// Shifts only current; the bounds stay put and the result may leave them.
    /// </summary>
    public static MITClampedValue operator +(MITClampedValue _value1, float _value2)
    {
        return new MITClampedValue(_value1.min, _value1.current + _value2, _value1.max);
    }

    public static MITClampedValue operator -(MITClampedValue _value1, float _value2)
    {
        return new MITClampedValue(_value1.min, _value1.current - _value2, _value1.max);
    }

    public static implicit operator float(MITClampedValue value)
    {
        return value.current;
    }

    /// <summary>
    /// Packs current into x and max into y, matching the Vector2 conversion back with min 0.
    /// </summary>
    public static implicit operator Vector2(MITClampedValue value)
    {
        return new Vector2(value.current, value.max);
    }

    public static implicit operator MITClampedValue(Vector2 value)
    {
        return new MITClampedValue(value.x, value.y);
    }

    /// <summary>
    /// Rounds all three fields in place to whole numbers while keeping them as floats.
    /// </summary>
    public void ToInt()
    {
        min = Mathf.RoundToInt(min);
        current = Mathf.RoundToInt(current);
        max = Mathf.RoundToInt(max);
    }

    /// <summary>
    /// Shows current and max only; min is left out.
    /// </summary>
    public override string ToString()
    {
        return current.ToString()+" | "+max.ToString();
    }
}
