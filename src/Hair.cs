/*
 * Simulates a strand of characters hanging from a root point as a chain of nodes, one node per
 * character, and renders each character at its node. The constructor lays the nodes out straight
 * from the root at rootRotation, restLength apart. Each Draw call pins node 0 to rootPosition,
 * applies a root spring, gravity and bending impulses, integrates with damping, enforces segment
 * lengths over ten passes and then draws. SetPos moves the root; the strand follows on later Draw
 * calls.
 */
using System.Collections.Generic;
using UnityEngine;

public class Hair
{
    public float x;
    public float y;
    public float z;

    public string str;
    public int numSymbols = 10;
    public float restLength = 1.0f;  // Целевая длина между узлами
    public float springK = 10f;     // Жесткость пружинок
    public float damping = 0.5f;     // Затухание колебаний 0.5f      
    public float bendK = 0.6f;       // Коэффициент сопротивления изгибу 0.6f
    public float globalDamp = 0.99f; // Гидродинамическое затухание 0.99f
    /// <summary>
    /// Draw negates this for the y component, so the default -29.81 pushes nodes by +29.81 on y.
    /// </summary>
    public float gravityStrength = -29.81f;
    public float gravityStrengthH = 0f;

    private Vector2[] positions;     // Текущие позиции символов
    private Vector2[] velocities;    // Скорости символов
    public Vector2 rootPosition = Vector2.zero; // Закрепленная точка (точка прикрепления)
    private Color[] colors;

    public float rootRotation;

    /// <summary>
    /// angle is in degrees, as Quaternion.Euler takes them. Draw reads positions[1], so s needs at
    /// least two characters.
    /// </summary>
    public Hair(float x_, float y_, float z_, float angle, float d, string s, Color color, float bandFactor=0.6f, float g=-30)
    {
        x = x_;
        y = y_;
        z = z_;
        rootPosition = new Vector2(x, y);
        rootRotation = angle;
        restLength = d;
        str = s;
        bendK = bandFactor;
        gravityStrength = g;
        numSymbols = s.Length;

        positions = new Vector2[numSymbols];
        velocities = new Vector2[numSymbols];
        colors = new Color[numSymbols];
        
        for(int line = 0; line < numSymbols; line++)
        {
            colors[line] = color;
        }

        Vector2 direction = Quaternion.Euler(0f, 0f, rootRotation) * Vector2.right;

        positions[0] = rootPosition;
        velocities[0] = Vector2.zero;

        for (int i = 1; i < numSymbols; i++)
        {
            positions[i] = positions[i - 1] + direction * restLength;
            velocities[i] = Vector2.zero;
        }
    }

    public void SetPos(float x_, float y_, float z_)
    {
        x = x_;
        y = y_;
        z = z_;
        rootPosition = new Vector2(x, y);
    }

    public void Draw(float t, float dt, List<OneChar> oneChars = null)
    {
        if (dt > 0.05f) dt = 0.05f;
        // Each call advances the simulation by a fixed step of 0.005.
        dt = 0.005f;
        positions[0] = rootPosition;

        Vector2 direction = Quaternion.Euler(0f, 0f, rootRotation) * Vector2.right;

        // 1. Применяем внешние силы (гравитация)
        Vector2 force = (positions[0] + direction * restLength - positions[1]) * springK;
        velocities[1] += force * dt;

        Vector2 gravity = new Vector2(gravityStrengthH, -gravityStrength);
        for (int i = 1; i < numSymbols; i++)
        {
            velocities[i] += gravity * dt;
        }

        // 2. Симуляция изгиба (сопротивление изгибу)
        for (int i = 1; i < numSymbols - 1; i++)
        {
            Vector2 prevSegment = positions[i] - positions[i - 1];
            Vector2 nextSegment = positions[i + 1] - positions[i];

            float angle = Vector2.SignedAngle(prevSegment, nextSegment);
            float bendForce = -bendK * angle;

            // Применяем силу изгиба к сегментам
            Vector2 prevPerp = new Vector2(-prevSegment.y, prevSegment.x).normalized;
            Vector2 nextPerp = new Vector2(-nextSegment.y, nextSegment.x).normalized;

            // At i = 1 the impulse lands on velocities[0], which has no effect since node 0 is
            // never integrated.
            velocities[i - 1] += prevPerp * bendForce * dt;
            velocities[i + 1] += nextPerp * bendForce * dt;
        }

        // 3. Обновление позиций и затухание
        for (int i = 1; i < numSymbols; i++)
        {
            positions[i] += velocities[i] * dt;
            // At 0.99 per step, about 37% of a velocity remains after 100 steps.
            velocities[i] *= globalDamp; // Глобальное затухание
        }

        // 4. Применяем ограничения расстояния (Position-Based)
        for (int iter = 0; iter < 10; iter++)
        {
            for (int i = 1; i < numSymbols; i++)
            {
                Vector2 delta = positions[i] - positions[i - 1];
                float currentLength = delta.magnitude;

                if (currentLength > 0f)
                {
                    Vector2 correction = 0.5f * (currentLength - restLength) * (delta / currentLength);
                    positions[i] -= correction;
                    positions[i - 1] += correction;
                }
            }
        }

        // 6. Отображение
        for (int line = 0; line < numSymbols; line++)
        {
            // When a list is given, characters are appended with time t for the caller to draw
            // instead of being rendered here.
            if (oneChars is null) Globals.RenderChr((int)str[line], positions[line].x, positions[line].y, z, colors[line]);
            else oneChars.Add(new OneChar(str[line], positions[line].x, positions[line].y, z, colors[line], t));
        }
    }
}
