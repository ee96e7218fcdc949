/*
 * Shows a Kinect sensor's color image, a grayscale rendering of its depth image and the tracked
 * joints of one skeleton in WPF controls. The constructor builds the UI, then InitializeKinect
 * picks the first sensor, enables three streams and attaches a handler to each. It starts the
 * sensor only after all handlers are attached. Each handler copies the frame's data into a fresh
 * array and then either replaces an image source or moves ellipses. Depth values pass through
 * CalculateIntensityFromDepth and joints through SetPosition.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Kinect;

namespace KinectTest
{
    public partial class MainWindow
    {
        private const float MaxDepthDistance = 4095f;
        private const float MinDepthDistance = 850f;
        /// <summary>
        /// Width of the depth range that is mapped onto intensities: 4095 - 850 = 3245.
        /// </summary>
        private const float MaxDepthDistanceOffset = MaxDepthDistance - MinDepthDistance;


        /// <summary>
        /// Stays null when no sensor is connected, because InitializeKinect then returns without
        /// assigning it.
        /// </summary>
        private KinectSensor kinectSensor;

        public MainWindow()
        {
            InitializeComponent();

            InitializeKinect();
        }

        private void InitializeKinect()
        {
            // Only the first sensor in the list is used; with none connected, the window opens
            // with no streams and no status text.
            if(KinectSensor.KinectSensors.Count > 0)
            {
                kinectSensor = KinectSensor.KinectSensors[0];

                // using color
                kinectSensor.ColorStream.Enable();
                kinectSensor.ColorFrameReady += delegate(object sender, ColorImageFrameReadyEventArgs e)
                {
                    using (var colorFrame = e.OpenColorImageFrame())
                    {
                        // The frame can come back null, so the handler skips that event rather
                        // than dereferencing it.
                        if (colorFrame == null)
                            return;

                        var pixelData = new byte[colorFrame.PixelDataLength];
                        colorFrame.CopyPixelDataTo(pixelData);
                        // Stride is the byte length of one row, which is width times bytes per
                        // pixel; the data is read as Bgr32.
                        kinectColorImageFrame.Source = BitmapSource.Create(colorFrame.Width, colorFrame.Height,
                            96d, 96d, System.Windows.Media.PixelFormats.Bgr32, null, pixelData, colorFrame.Width * colorFrame.BytesPerPixel);
                    }
                };

                // using depth
                kinectSensor.DepthStream.Enable();
                kinectSensor.DepthFrameReady += delegate(object sender, DepthImageFrameReadyEventArgs e)
                {
                    using (var depthFrame = e.OpenDepthImageFrame())
                    {
                        if (depthFrame == null)
                            return;

                        var pixelData = new short[depthFrame.PixelDataLength];
                        depthFrame.CopyPixelDataTo(pixelData);

                        // Four output bytes per depth pixel to match Bgr32; the fourth byte of
                        // each pixel stays zero because the loop writes only the first three.
                        var colorData = new byte[depthFrame.Width * depthFrame.Height * 4];

                        // Both indices advance together, one short in and four bytes out, and the
                        // loop stops when either array runs out.
                        for (int depthIndex = 0, colorIndex = 0;
                            depthIndex < pixelData.Length && colorIndex < colorData.Length; 
                            depthIndex++, colorIndex += 4)
                        {
                            // The low bits of each depth value hold the player index, so shifting
                            // them off leaves only the distance.
                            int distance = pixelData[depthIndex] >> DepthImageFrame.PlayerIndexBitmaskWidth;

                            // Nearer pixels come out brighter: 850 or less gives 255 and 4095 gives 0.
                            byte intensity = CalculateIntensityFromDepth(distance);
                            colorData[colorIndex] = intensity;
                            colorData[colorIndex + 1] = intensity;
                            colorData[colorIndex + 2] = intensity;
                        }
                        kinectDepthImageFrame.Source = BitmapSource.Create(depthFrame.Width, depthFrame.Height,
                            96d, 96d, System.Windows.Media.PixelFormats.Bgr32, null, colorData, depthFrame.Width * 4);
                    }
                };


                // using skeleton
                kinectSensor.SkeletonStream.Enable();
                kinectSensor.SkeletonFrameReady += delegate(object sender, SkeletonFrameReadyEventArgs e)
                {
                    using (var skeletonFrame = e.OpenSkeletonFrame())
                    {
                        if (skeletonFrame == null)
                            return;

                        // The frame's skeleton data is copied into a fresh six-slot array on every
                        // event.
                        var skeletons = new Skeleton[6];
                        skeletonFrame.CopySkeletonDataTo(skeletons);
                        // Each untracked slot sets the text to not found, but the first tracked
                        // skeleton sets it to found, places the ellipses and breaks. So only that
                        // skeleton is drawn, and the found text stands.
                        foreach (var skeleton in skeletons)
                        {
                            if (skeleton.TrackingState == SkeletonTrackingState.Tracked)
                            {
                                textSkeletonState.Text = "Found Skeleton";

                                SetPosition(boneHead, skeleton.Joints[JointType.Head]);
                                SetPosition(boneShoulderCenter, skeleton.Joints[JointType.ShoulderCenter]);
                                SetPosition(boneShoulderLeft, skeleton.Joints[JointType.ShoulderLeft]);
                                SetPosition(boneShoulderRight, skeleton.Joints[JointType.ShoulderRight]);
                                SetPosition(boneSpine, skeleton.Joints[JointType.Spine]);
                                SetPosition(boneHipCenter, skeleton.Joints[JointType.HipCenter]);
                                SetPosition(boneHipLeft, skeleton.Joints[JointType.HipLeft]);
                                SetPosition(boneHipRight, skeleton.Joints[JointType.HipRight]);
                                SetPosition(boneKneeLeft, skeleton.Joints[JointType.KneeLeft]);
                                SetPosition(boneKneeRight, skeleton.Joints[JointType.KneeRight]);
                                SetPosition(boneAnkleLeft, skeleton.Joints[JointType.AnkleLeft]);
                                SetPosition(boneAnkleRight, skeleton.Joints[JointType.AnkleRight]);
                                SetPosition(boneFootLeft, skeleton.Joints[JointType.FootLeft]);
                                SetPosition(boneFootRight, skeleton.Joints[JointType.FootRight]);
                                SetPosition(boneElbowLeft, skeleton.Joints[JointType.ElbowLeft]);
                                SetPosition(boneElbowRight, skeleton.Joints[JointType.ElbowRight]);
                                SetPosition(boneWristLeft, skeleton.Joints[JointType.WristLeft]);
                                SetPosition(boneWristRight, skeleton.Joints[JointType.WristRight]);
                                SetPosition(boneHandLeft, skeleton.Joints[JointType.HandLeft]);
                                SetPosition(boneHandRight, skeleton.Joints[JointType.HandRight]);
                                
                                break;
                            }

                            textSkeletonState.Text = "Not Found Skeleton";
                        }
                    }
                };
                
                // Status and id are read once, before Start, and are not updated afterwards.
                textKinectState.Text = kinectSensor.Status.ToString();
                textUniqueKinectId.Text = kinectSensor.UniqueKinectId;

                kinectSensor.Start();    
            }
        }
        /// <summary>
        /// Scales joint coordinates by 200 and negates Y because canvas Top grows downward; a joint
        /// at X 0.5, Y 0.3 lands at Left 100, Top -60. Negative results place the ellipse left of
        /// or above the canvas origin.
        /// </summary>
        private void SetPosition( Ellipse ellipse, Joint joint )
        {
            Canvas.SetLeft(ellipse, joint.Position.X * 200 );
            Canvas.SetTop(ellipse, -joint.Position.Y * 200 );
        }

        /// <summary>
        /// The subtraction yields a float, so the division keeps its fraction. For distance 2000:
        /// 255 * 1150 / 3245 ≈ 90.37, and 255 - 90.37 = 164.63, which the cast truncates to 164.
        /// </summary>
        private byte CalculateIntensityFromDepth(int distance)
        {
            return (byte)(255 - 255 * Math.Max(distance - MinDepthDistance, 0) /
                (MaxDepthDistanceOffset));
        }
    }
}
