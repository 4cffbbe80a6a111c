/// <summary>
/// Stores positions for eight face features and blends each one from a previous instance. Each
/// getter returns its own raw field while t is negative. Otherwise it linearly mixes prev's raw
/// field with its own by t. Setters write only the raw field and leave t and prev unchanged.
/// </summary>
public class PumpkinFacePos{
public float _eyeLeftX, _eyeRightX, _eyeLeftY, _eyeRightY, _noseX, _noseY, _mouthX, _mouthY;
public PumpkinFacePos prev;
/// <summary>
/// A negative value means no blending. Any value from zero upward needs prev set, and nothing
/// clamps t, so values above one extrapolate.
/// </summary>
public float t = -1;
public float eyeLeftX
{
    get
    {
        if(t<0)
            return _eyeLeftX;
        // Example: prev 10, own 20 and t 0.25 give 7.5 plus 5, which is 12.5.
        return prev._eyeLeftX * (1-t) + _eyeLeftX * t;
    }
    set
    {
        _eyeLeftX = value;
    }
}
public float eyeRightX
{
    get
    {
        if(t<0)
            return _eyeRightX;
        return prev._eyeRightX * (1-t) + _eyeRightX * t;
    }
    set
    {
        _eyeRightX = value;
    }
}
public float eyeLeftY
{
    get
    {
        if(t<0)
            return _eyeLeftY;
        return prev._eyeLeftY * (1-t) + _eyeLeftY * t;
    }
    set
    {
        _eyeLeftY = value;
    }
}
public float eyeRightY
{
    get
    {
        if(t<0)
            return _eyeRightY;
        return prev._eyeRightY * (1-t) + _eyeRightY * t;
    }
    set
    {
        _eyeRightY = value;
    }
}
public float noseX
{
    get
    {
        if(t<0)
            return _noseX;
        return prev._noseX * (1-t) + _noseX * t;
    }
    set
    {
        _noseX = value;
    }
}
public float noseY
{
    get
    {
        if(t<0)
            return _noseY;
        return prev._noseY * (1-t) + _noseY * t;
    }
    set
    {
        _noseY = value;
    }
}
public float mouthX
{
    get
    {
        if(t<0)
            return _mouthX;
        return prev._mouthX * (1-t) + _mouthX * t;
    }
    set
    {
        _mouthX = value;
    }
}
public float mouthY
{
    get
    {
        if(t<0)
            return _mouthY;
        // This reads prev's raw field, not its property, so prev's own t has no effect.
        return prev._mouthY * (1-t) + _mouthY * t;
    }
    set
    {
        _mouthY = value;
    }
}
}
