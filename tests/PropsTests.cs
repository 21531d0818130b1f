/*
 * Plays the scene's props frame by frame. It covers the bubble wand, whose bubble grows while B is
 * held and floats off once large enough, and the key rail, whose keys slide under gravity and
 * click on collision. It also covers BlendShapeTransfer, which copies blend-shape weights from a
 * parent renderer or a VRM blend-shape proxy.
 */
using System.Linq;
using UnityEngine;
using VRM;
using Xunit;

public class PropsTests : SceneTest
{
    [Fact]
    public void BubbleRisesWhileBIsHeldSinksBackAndIsReleasedAtItsScale()
    {
        Start();
        var wand = scene.Find("Bubble Wand").transform;
        var bubble = wand.GetChild(0).GetComponent<MeshRenderer>();
        float scale = bubble.material.GetFloat("Scale");
        Assert.Equal("Bubble(Clone)", bubble.name);
        Assert.True(bubble.gameObject.activeSelf);
        Assert.InRange(scale, 0.1f, 0.3f);
        Assert.Equal(scale, bubble.material.GetFloat("Wand_Height_Outer"));
        Assert.NotEqual(0, bubble.material.GetFloat("Time_Offset"));
        // Each bubble gets its own material instance with a random scale, so the prefab's shared
        // material stays at 0.
        Assert.Equal(0, Get<BubbleWand>("Bubble Wand").bubblePrefab.GetComponent<MeshRenderer>().sharedMaterial.GetFloat("Scale"));

        Do("key B", "wait 6");
        // After six frames of holding B, the bubble has risen 0.05 from its rest height of
        // -scale/2, and the shader's wand height mirrors that.
        Assert.Equal(-scale / 2 + 0.05f, bubble.transform.localPosition.y, 4);
        Assert.Equal(scale / 2 - 0.05f, bubble.material.GetFloat("Wand_Height"), 4);
        Do("key B up", "wait 3");
        // Letting go returns it to rest, where it stays.
        Assert.Equal(-scale / 2, bubble.transform.localPosition.y, 4);
        Frames(3);
        Assert.Equal(-scale / 2, bubble.transform.localPosition.y, 4);

        Do("key B");
        // Holding B for scale × 120 + 1 frames (25 frames at scale 0.2) is enough for the bubble
        // to detach from the wand.
        Frames((int)(scale * 120) + 1);
        Assert.Null(bubble.transform.parent);
        Do("key B up", "wait 1");
        // A fresh bubble then takes its place as the wand's first child, while the released one
        // rises and is destroyed within 300 frames.
        Assert.NotSame(bubble.transform, wand.GetChild(0));
        float y = bubble.transform.position.y;
        Frames(60);
        Assert.True(bubble.transform.position.y > y + 0.3f);
        Frames(240);
        Assert.True(bubble == null);
    }

    [Fact]
    public void KeysStayOnALevelRailAndSlideDownATiltedOneToStack()
    {
        Build();
        var rail = Get<TransformSlider>("Key Rail");
        var tilt = rail.transform.rotation;
        rail.transform.rotation = Quaternion.identity;
        Frames(60);
        // On a level rail, the keys keep their starting positions along it.
        Assert.Equal(new[] { 0.4f, 0.6f, 0.8f }, rail.sliderTransforms.Select(s => s.t), (a, b) => Mathf.Abs(a - b) < 1e-5f);

        rail.transform.rotation = tilt;
        Frames(120);
        // Tilted, they slide down and stack 0.2 apart from the low end.
        Assert.Equal(new[] { 0f, 0.2f, 0.4f }, rail.sliderTransforms.Select(s => s.t), (a, b) => Mathf.Abs(a - b) < 1e-5f);
        foreach (var s in rail.sliderTransforms)
        {
            var onRail = Vector3.Lerp(rail.transform.position, rail.transform.position + rail.transform.forward * rail.length, s.t);
            // Each key hangs below its rail point at the curve-scaled distance, with its down
            // direction along gravity.
            Assert.Equal(rail.scaleCurve.Evaluate(s.t) * rail.scale, Vector3.Distance(onRail, s.transform.position), 4);
            Assert.True(Vector3.Angle(-s.transform.up, rail.gravity) < 0.1f);
        }
    }

    [Fact]
    public void FasterKeyCatchesUpAndTheCollisionClicks()
    {
        Build();
        var rail = Get<TransformSlider>("Key Rail");
        // Key 1, frictionless, catches up with the slower key 0, and static friction 1 keeps key 2
        // at 0.8.
        rail.sliderTransforms[0].slidingFriction = 0.35f;
        rail.sliderTransforms[1].slidingFriction = 0;
        rail.sliderTransforms[2].staticFriction = 1;
        Frames(2);
        var audio = Get<AudioSource>("Key Rail");
        // No click has played after two frames; by twelve, the collision has played clip 0 at a
        // volume between 0.01 and 1.
        Assert.Empty(audio.played);
        Frames(10);
        Assert.NotEmpty(audio.played);
        Assert.All(audio.played, p => Assert.Same(rail.audioClips[0], p.clip));
        Assert.InRange(audio.played[0].volumeScale, 0.01f, 1);
        Assert.Equal(0.8f, rail.sliderTransforms[2].t, 5);
    }

    [Fact]
    public void BlendShapesFollowTheParentRendererByIndexOrTheProxyByName()
    {
        SkinnedMeshRenderer Renderer(GameObject go, params string[] shapes)
        {
            var mesh = new Mesh();
            foreach (var shape in shapes)
            {
                mesh.AddBlendShapeFrame(shape, 100, null, null, null);
            }
            var r = go.AddComponent<SkinnedMeshRenderer>();
            r.sharedMesh = mesh;
            return r;
        }
        var parent = new GameObject("Body");
        var source = Renderer(parent, "A", "B", "C");
        var child = new GameObject("Copy");
        child.transform.parent = parent.transform;
        var copy = Renderer(child, "X", "Y");
        child.AddComponent<BlendShapeTransfer>();
        source.SetBlendShapeWeight(0, 10);
        source.SetBlendShapeWeight(1, 20);
        source.SetBlendShapeWeight(2, 30);
        Frames(1);
        // Under a plain renderer, weights copy by index: the copy's two shapes take the first two
        // weights and the third is dropped.
        Assert.Equal((10f, 20f), (copy.GetBlendShapeWeight(0), copy.GetBlendShapeWeight(1)));

        var proxy = new GameObject("Proxy").AddComponent<VRMBlendShapeProxy>();
        child.transform.parent = proxy.transform;
        child.AddComponent<BlendShapeTransfer>();
        var face = Renderer(new GameObject("Face"), "Blink", "Joy", "Other");
        face.transform.parent = proxy.transform;
        face.gameObject.AddComponent<BlendShapeTransfer>();
        face.SetBlendShapeWeight(2, 7);
        proxy.ImmediatelySetValue(new BlendShapeKey("Joy"), 0.5f);
        proxy.ImmediatelySetValue(new BlendShapeKey("Blink"), 1);
        proxy.ImmediatelySetValue(new BlendShapeKey("Missing"), 0.3f);
        Frames(1);
        // Under a proxy, weights go by name, with proxy values of 0–1 scaled to 0–100; an unknown
        // key is ignored, and a shape with no key keeps its weight of 7.
        Assert.Equal(new[] { 100f, 50f, 7f }, Enumerable.Range(0, 3).Select(face.GetBlendShapeWeight));
    }
}
