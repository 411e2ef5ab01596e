/*
 * Checks two scene components alone, each after an engine reset: a teleport whose direction of
 * movement depends on its call arguments, and a grass renderer whose buffers must survive being
 * switched off and on.
 */
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Objects that scenes and rooms hold, alone.</summary>
    public class SceneObjectTests
    {
        [Fact]
        public void TeleportMovesTheGivenObjectToItsTargetOrItsObjectToTheGivenOne()
        {
            Engine.Reset();
            var teleport = new GameObject("Teleport").AddComponent<Teleport_Object>();
            Transform own = new GameObject("Own").transform, target = new GameObject("Target").transform, given = new GameObject("Given").transform;
            Scenes.Set(teleport, "objectToTeleport", own);
            Scenes.Set(teleport, "targetTransform", target);
            target.position = new Vector3(1, 2, 3);
            given.position = new Vector3(7, 8, 9);

            // With only a transform given, that transform is sent to targetTransform's position
            // (1,2,3), and objectToTeleport stays at the origin.
            teleport.TeleportToTransform(given);
            Assert.Equal((new Vector3(1, 2, 3), Vector3.zero), (given.position, own.position));

            // Restored because the first call moved it; with true, false the call instead moves
            // objectToTeleport onto the given transform's position and rotation.
            given.position = new Vector3(7, 8, 9);
            given.rotation = Quaternion.Euler(0, 90, 0);
            teleport.TeleportToTransform(given, true, false);
            Assert.Equal((new Vector3(7, 8, 9), given.rotation), (own.position, own.rotation));
        }

        [Fact]
        public void GrassDisabledAndEnabledAgainDrawsFromLiveBuffers()
        {
            Engine.Reset();
            var grass = new GameObject("Grass").AddComponent<GrassRenderer>();
            (grass.sizeX, grass.sizeZ, grass.density, grass.grassMaterial) = (2, 2, 1, new Material((Shader)null));
            // One frame runs before the disable and one after the re-enable, so the buffers are
            // read after the renderer has run again.
            Engine.Step(0.02f);
            grass.gameObject.SetActive(false);
            grass.gameObject.SetActive(true);
            Engine.Step(0.02f);
            foreach (var buffer in new[] { "instanceBuffer", "argsBuffer" })
                Assert.True(((GraphicsBuffer)World.Field(grass, buffer)).IsValid(), buffer);
        }
    }
}
