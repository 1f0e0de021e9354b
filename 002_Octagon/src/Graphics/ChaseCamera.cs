/*
 * Adds nothing to Camera, so it behaves exactly like the base camera.
 */
using Microsoft.Xna.Framework;

namespace OctagonLibrary.Graphics
{
    public class ChaseCamera : Camera
    {
    }
}
