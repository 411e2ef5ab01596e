/*
 * Rebuilds the scene's light-probe lighting at runtime. One frame after start it collects every
 * Light in the scene, clears each probe's spherical harmonics and adds the m_Ambient color. It
 * then adds each directional light unchanged and each point light with distance falloff, and
 * assigns the coefficients back to LightmapSettings.lightProbes. Spot and other light types add
 * nothing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

public class LightProbeRuntime : MonoBehaviour
{
    public Color m_Ambient;

    private Light[] m_Lights;

    IEnumerator Start()
    {
        yield return null; // wait one frame
        m_Lights = FindObjectsByType<Light>(FindObjectsSortMode.None);

        // Retrieve the baked Spherical Harmonics (SH) of light probes
        SphericalHarmonicsL2[] coefficients = LightmapSettings.lightProbes.bakedProbes;
        // The positions and coefficients arrays are indexed together; entry i of each belongs to
        // probe i.
        Vector3[] positions = LightmapSettings.lightProbes.positions;
        int probeCount = LightmapSettings.lightProbes.count;

        // clear SH
        for (int i = 0; i < probeCount; i++)
            coefficients[i].Clear();

        // Update SH for ambient light
        for (int i = 0; i < probeCount; i++)
            coefficients[i].AddAmbientLight(m_Ambient);

        // Update SH for each light in the scene
        foreach (Light light in m_Lights)
        {
            // A light shines along its forward axis, so the direction pointing back toward the
            // light is -forward.
            if (light.type == LightType.Directional)
            {
                for (int i = 0; i < probeCount; i++)
                    coefficients[i].AddDirectionalLight(-light.transform.forward, light.color, light.intensity);
            }
            else if (light.type == LightType.Point)
            {
                for (int i = 0; i < probeCount; i++)
                    SHAddPointLight(positions[i], light.transform.position, light.range, light.color, light.intensity, ref coefficients[i]);
            }
        }

        // Apply the SH into the LightProbes of the scene
        LightmapSettings.lightProbes.bakedProbes = coefficients;
    }

    /// <summary>
    /// Adds a point light to one probe as a directional light aimed from the probe toward the
    /// light, with its intensity scaled by distance.
    /// </summary>
    private void SHAddPointLight(Vector3 probePosition, Vector3 position, float range, Color color, float intensity, ref SphericalHarmonicsL2 sh)
    {
        Vector3 direction = position - probePosition;
        // The falloff is 1 / (1 + 25·d²/range²): 1 at the probe itself, 1/26 (about 0.038) at a
        // distance equal to the range, and it never reaches zero.
        float attenuation = 1.0f / (1.0f + 25.0f * (direction.sqrMagnitude / (range * range)));
        sh.AddDirectionalLight(direction.normalized, color, intensity * attenuation);
    }
}
