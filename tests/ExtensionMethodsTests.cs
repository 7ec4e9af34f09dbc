using System.Globalization;
using System.Threading;
using UnityEngine;
using Xunit;

// The scene and the frame loop are one per process, as in Unity: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ExtensionMethodsTests
{
    [Fact]
    public void ToCustomStringAndToHV()
    {
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.Equal("1.3/0.0/-3.0/2.0", new Vector4(1.26f, 0, -3, 2).ToCustomString());
        Vector2 hv = new Vector3(10, 2, 5).ToHV();
        Assert.Equal(21.8014, hv.x, 1e-3);
        Assert.Equal(63.4349, hv.y, 1e-3);
    }
}
