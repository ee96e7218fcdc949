// Stand-in for the Kinect for Windows SDK v1.x (Microsoft.Kinect) and its sensor, so that
// KinectTest builds and runs without the SDK or a device. It holds only what KinectTest calls.
// The one sensor it lists makes up its frames: a moving color pattern, depth that runs across
// the image, and a standing skeleton that is tracked for part of every five seconds.
// For a real sensor, reference the SDK's own Microsoft.Kinect.dll in its place.
using System;
using System.Collections.ObjectModel;
using System.Threading;

namespace Microsoft.Kinect
{
    public enum KinectStatus
    {
        Connected
    }

    public class KinectSensor
    {
        private const int FrameInterval = 33;

        private static readonly ReadOnlyCollection<KinectSensor> sensors =
            new ReadOnlyCollection<KinectSensor>(new[] { new KinectSensor("StandIn-0") });

        private SynchronizationContext context;
        private Timer timer;
        private int frameNumber;

        private KinectSensor(string uniqueKinectId)
        {
            UniqueKinectId = uniqueKinectId;
            ColorStream = new KinectStream();
            DepthStream = new KinectStream();
            SkeletonStream = new KinectStream();
        }

        public static ReadOnlyCollection<KinectSensor> KinectSensors { get { return sensors; } }

        public KinectStream ColorStream { get; private set; }
        public KinectStream DepthStream { get; private set; }
        public KinectStream SkeletonStream { get; private set; }

        public KinectStatus Status { get { return KinectStatus.Connected; } }
        public string UniqueKinectId { get; private set; }

        public event EventHandler<ColorImageFrameReadyEventArgs> ColorFrameReady;
        public event EventHandler<DepthImageFrameReadyEventArgs> DepthFrameReady;
        public event EventHandler<SkeletonFrameReadyEventArgs> SkeletonFrameReady;

        // Frames are raised about 30 times a second, posted to the SynchronizationContext current at
        // Start(), so that handlers run on the thread that called it.
        public void Start()
        {
            if (timer != null)
                return;
            context = SynchronizationContext.Current ?? new SynchronizationContext();
            timer = new Timer(state => context.Post(RaiseFrames, Interlocked.Increment(ref frameNumber)),
                null, 0, FrameInterval);
        }

        private void RaiseFrames(object state)
        {
            int frame = (int)state;
            var colorFrameReady = ColorFrameReady;
            if (ColorStream.IsEnabled && colorFrameReady != null)
                colorFrameReady(this, new ColorImageFrameReadyEventArgs(frame));
            var depthFrameReady = DepthFrameReady;
            if (DepthStream.IsEnabled && depthFrameReady != null)
                depthFrameReady(this, new DepthImageFrameReadyEventArgs(frame));
            var skeletonFrameReady = SkeletonFrameReady;
            if (SkeletonStream.IsEnabled && skeletonFrameReady != null)
                skeletonFrameReady(this, new SkeletonFrameReadyEventArgs(frame));
        }
    }

    public class KinectStream
    {
        internal bool IsEnabled { get; private set; }

        public void Enable()
        {
            IsEnabled = true;
        }
    }

    public class ColorImageFrameReadyEventArgs : EventArgs
    {
        private readonly int frameNumber;

        internal ColorImageFrameReadyEventArgs(int frameNumber)
        {
            this.frameNumber = frameNumber;
        }

        public ColorImageFrame OpenColorImageFrame()
        {
            return new ColorImageFrame(frameNumber);
        }
    }

    public class DepthImageFrameReadyEventArgs : EventArgs
    {
        private readonly int frameNumber;

        internal DepthImageFrameReadyEventArgs(int frameNumber)
        {
            this.frameNumber = frameNumber;
        }

        public DepthImageFrame OpenDepthImageFrame()
        {
            return new DepthImageFrame(frameNumber);
        }
    }

    public class SkeletonFrameReadyEventArgs : EventArgs
    {
        private readonly int frameNumber;

        internal SkeletonFrameReadyEventArgs(int frameNumber)
        {
            this.frameNumber = frameNumber;
        }

        public SkeletonFrame OpenSkeletonFrame()
        {
            return new SkeletonFrame(frameNumber);
        }
    }

    // Bgr32 pixels: blue, green, red and an unused byte.
    public sealed class ColorImageFrame : IDisposable
    {
        private readonly int frameNumber;

        internal ColorImageFrame(int frameNumber)
        {
            this.frameNumber = frameNumber;
        }

        public int Width { get { return 640; } }
        public int Height { get { return 480; } }
        public int BytesPerPixel { get { return 4; } }
        public int PixelDataLength { get { return Width * Height * BytesPerPixel; } }

        public void CopyPixelDataTo(byte[] pixelData)
        {
            for (int y = 0, i = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++, i += BytesPerPixel)
                {
                    pixelData[i] = (byte)(x + frameNumber * 4);
                    pixelData[i + 1] = (byte)(y + frameNumber * 2);
                    pixelData[i + 2] = (byte)((x ^ y) + frameNumber);
                }
            }
        }

        public void Dispose()
        {
        }
    }

    // Each value is a distance in millimetres shifted left by PlayerIndexBitmaskWidth, with
    // player index 0 in the low bits.
    public sealed class DepthImageFrame : IDisposable
    {
        public const int PlayerIndexBitmaskWidth = 3;

        private const int NearestDistance = 800;
        private const int FarthestDistance = 4000;

        private readonly int frameNumber;

        internal DepthImageFrame(int frameNumber)
        {
            this.frameNumber = frameNumber;
        }

        public int Width { get { return 320; } }
        public int Height { get { return 240; } }
        public int PixelDataLength { get { return Width * Height; } }

        // Distances run from near at the left to far at the right, and drift with the frame.
        public void CopyPixelDataTo(short[] pixelData)
        {
            for (int y = 0, i = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++, i++)
                {
                    int column = (x + frameNumber) % Width;
                    int distance = NearestDistance + column * (FarthestDistance - NearestDistance) / (Width - 1);
                    pixelData[i] = (short)(distance << PlayerIndexBitmaskWidth);
                }
            }
        }

        public void Dispose()
        {
        }
    }

    public sealed class SkeletonFrame : IDisposable
    {
        // Out of every 150 frames (five seconds), the first 100 hold a tracked skeleton.
        private const int Period = 150;
        private const int TrackedFrames = 100;
        private const int TrackedSlot = 2;

        private readonly int frameNumber;

        internal SkeletonFrame(int frameNumber)
        {
            this.frameNumber = frameNumber;
        }

        // Every slot gets a skeleton; at most one, not in the first slot, is tracked.
        public void CopySkeletonDataTo(Skeleton[] skeletonData)
        {
            bool tracked = frameNumber % Period < TrackedFrames;
            for (int slot = 0; slot < skeletonData.Length; slot++)
            {
                skeletonData[slot] = tracked && slot == TrackedSlot
                    ? new Skeleton(SkeletonTrackingState.Tracked, new JointCollection(frameNumber))
                    : new Skeleton(SkeletonTrackingState.NotTracked, new JointCollection());
            }
        }

        public void Dispose()
        {
        }
    }

    public enum SkeletonTrackingState
    {
        NotTracked,
        PositionOnly,
        Tracked
    }

    public class Skeleton
    {
        internal Skeleton(SkeletonTrackingState trackingState, JointCollection joints)
        {
            TrackingState = trackingState;
            Joints = joints;
        }

        public SkeletonTrackingState TrackingState { get; private set; }
        public JointCollection Joints { get; private set; }
    }

    public enum JointType
    {
        HipCenter,
        Spine,
        ShoulderCenter,
        Head,
        ShoulderLeft,
        ElbowLeft,
        WristLeft,
        HandLeft,
        ShoulderRight,
        ElbowRight,
        WristRight,
        HandRight,
        HipLeft,
        KneeLeft,
        AnkleLeft,
        FootLeft,
        HipRight,
        KneeRight,
        AnkleRight,
        FootRight
    }

    public class JointCollection
    {
        private const float Distance = 2f;

        // X and Y in metres of each joint of a standing figure, in JointType order.
        private static readonly float[] StandingFigure =
        {
            0f, 0f, 0f, 0.2f, 0f, 0.5f, 0f, 0.7f,
            -0.2f, 0.45f, -0.35f, 0.2f, -0.45f, 0f, -0.5f, -0.08f,
            0.2f, 0.45f, 0.35f, 0.2f, 0.45f, 0f, 0.5f, -0.08f,
            -0.1f, -0.05f, -0.12f, -0.45f, -0.13f, -0.8f, -0.18f, -0.85f,
            0.1f, -0.05f, 0.12f, -0.45f, 0.13f, -0.8f, 0.18f, -0.85f
        };

        private readonly Joint[] joints = new Joint[StandingFigure.Length / 2];

        internal JointCollection()
        {
        }

        // The figure sways from side to side and raises its forearms and hands a little.
        internal JointCollection(int frameNumber)
        {
            float sway = 0.1f * (float)Math.Sin(frameNumber * 0.1);
            float lift = 0.15f * (float)Math.Sin(frameNumber * 0.2);
            for (int i = 0; i < joints.Length; i++)
            {
                var jointType = (JointType)i;
                bool forearm = jointType == JointType.WristLeft || jointType == JointType.HandLeft
                    || jointType == JointType.WristRight || jointType == JointType.HandRight;
                joints[i] = new Joint(new SkeletonPoint(StandingFigure[2 * i] + sway,
                    StandingFigure[2 * i + 1] + (forearm ? lift : 0f), Distance));
            }
        }

        public Joint this[JointType jointType]
        {
            get { return joints[(int)jointType]; }
        }
    }

    public struct Joint
    {
        internal Joint(SkeletonPoint position)
            : this()
        {
            Position = position;
        }

        public SkeletonPoint Position { get; private set; }
    }

    // A point in metres from the sensor: X to the right, Y up, Z away from it.
    public struct SkeletonPoint
    {
        internal SkeletonPoint(float x, float y, float z)
            : this()
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float X { get; private set; }
        public float Y { get; private set; }
        public float Z { get; private set; }
    }
}
