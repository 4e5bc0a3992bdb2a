/*
 * Adds a fading Perlin-noise offset to its object's position each frame, and can wrap another
 * CameraBehaviour. When decorate is set, Start marks it decorated so it stops moving itself. This
 * component's UpdatePosition then takes off last frame's offset, lets the wrapped behaviour move
 * the object from that clean position, and adds a fresh offset. A shake begins through StartShake
 * or the startShake flag and ends once elapsed passes duration.
 */
using UnityEngine;

public class PerlinShake : CameraBehaviour
{
    public string Label;

    public bool isShaking
    {
        get;
        private set;
    }

    public bool shakeOnX = true;
    public bool shakeOnY = true;
    public bool shakeOnZ = false;

    private Vector3 shakePosition = Vector3.zero;

    public float duration = 1f;
    public float amplitude = 0.5f;
    public float speed = 5f;

    public float falloffSlope = 1f;

    private Vector3 seedX = Vector2.zero;
    private Vector3 seedY = Vector2.zero;
    private Vector3 seedZ = Vector2.zero;

    /// <summary>
    /// Seeds are picked in 0 to perlinRange on each axis, so each shake samples a different region
    /// of the noise.
    /// </summary>
    private float perlinRange = 1000f;

    public CameraBehaviour decorate;

    public bool startShake = false;

    void Start()
    {
        if (decorate != null)
        {
            decorate.decorated = true;
        }
    }

    /// <summary>
    /// This will change the shake properties on the fly
    /// </summary>
    public void Config(float duration, float amplitude, float speed)
    {
        this.duration = duration;
        this.amplitude = amplitude;
        this.speed = speed;
    }

    private float elapsed = 0;

    public void StartShake()
    {
        elapsed = 0;
        isShaking = true;
        seedX = new Vector2(Random.value * perlinRange, Random.value * perlinRange);
        seedY = new Vector2(Random.value * perlinRange, Random.value * perlinRange);
        seedZ = new Vector2(Random.value * perlinRange, Random.value * perlinRange);
    }

    private void Shake()
    {
        elapsed += Time.deltaTime;

        var percent = elapsed / duration;

        // Example: a falloffSlope of 2 keeps full strength until halfway, since percent 0.25 gives
        // 1.5 clamped to 1, while percent 0.75 gives 0.5.
        var falloff = Mathf.Clamp((1 - percent) * falloffSlope, 0, 1);

        // With a duration of zero or less, percent is held at 0 and never passes 1, so the shake
        // never ends by itself and keeps full strength.
        if (duration <= 0)
        {
            percent = 0;
            falloff = 1;
        }

        if (percent > 1)
        {
            isShaking = false;
            // UpdatePosition already took the last offset off, so the next shake has none to undo.
            shakePosition = Vector3.zero;
            return;
        }

        float x = 0;
        float y = 0;
        float z = 0;

        if (shakeOnX)
        {
            // Subtracting 0.5 centres the noise on zero, giving offsets of up to about half the
            // amplitude either way; X walks the noise's first coordinate, Y and Z its second.
            x = (Mathf.PerlinNoise(seedX.x + elapsed * speed, seedX.y) - 0.5f) * amplitude * falloff;
        }

        if (shakeOnY)
        {
            y = (Mathf.PerlinNoise(seedY.x, elapsed * speed + seedY.y) - 0.5f) * amplitude * falloff;
        }

        if (shakeOnZ)
        {
            z = (Mathf.PerlinNoise(seedZ.x, elapsed * speed + seedZ.y) - 0.5f) * amplitude * falloff;
        }

        shakePosition = new Vector3(x, y, z);

        this.transform.position += shakePosition;
    }

    public override void UpdatePosition()
    {
        if (isShaking)
        {
            this.transform.position -= shakePosition;
        }

        if (decorate != null)
        {
            decorate.UpdatePosition();
        }

        if (isShaking)
        {
            Shake();
        }
    }

    void LateUpdate()
    {
        // If the flag is set while a shake is running, it stays set and starts a new shake once
        // the current one ends.
        if (startShake && !isShaking)
        {
            startShake = false;
            StartShake();
        }

        if (decorated)
        {
            return;
        }

        UpdatePosition();
    }
}
