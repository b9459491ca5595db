/*
 * Parses a binary skeleton recording held in a byte array. The reader first reads a fixed header,
 * then reads frames one after another until the stream ends. Each frame is a timestamp followed by
 * 18 joints, and each joint is three Int16 coordinates. Every SkeletonFrame then adds Spine,
 * SpineMid, HandLeft and HandRight where they are missing, working them out from the joints that
 * were read. Fake builds a 10-frame synthetic recording through the same frame and joint
 * constructors, so the derived joints appear in it as well.
 */
using Evvanor.VR.Shared;
using System;
using System.Collections.Generic;
using System.IO;

namespace Evvanor.VR.WebServicesClient.Server
{
    public class SkeletonData
    {
        public class HeaderData
        {
            /// <summary>
            /// Consumes the header in a fixed order: four characters decoded through the reader's
            /// encoding and discarded, an Int32 version, an Int64 timestamp, a 16-byte id and a
            /// single-precision elevation. The frames are read straight after these bytes, so any
            /// change to this sequence shifts every frame.
            /// </summary>
            public HeaderData(BinaryReader reader)
            {
                // Skip magic word
                reader.ReadChars(4);
                // Read version
                Version = reader.ReadInt32();
                // Read timestamp
                TimeStamp = reader.ReadInt64();

                // The 16 raw bytes go straight into the Guid(byte[]) constructor, so the byte
                // order of the id is the one that constructor expects.
                Id = new Guid(reader.ReadBytes(16));
                
                Elevation = reader.ReadSingle();
            }
            #region Fake
            private HeaderData()
            { }
            /// <summary>
            /// Returns a header that reads nothing from a stream, so all four properties keep their
            /// type defaults.
            /// </summary>
            public static HeaderData Fake()
            {
                return new HeaderData();
            }
            #endregion
            #region Properties
            public int Version { get; }
            public long TimeStamp { get; }
            public Guid Id { get; }
            public float Elevation { get; }
            #endregion
        }

        public class Frame
        {
            /// <summary>
            /// Reads a 4-byte unsigned timestamp, then hands the same reader to SkeletonFrame. One
            /// frame therefore takes 4 + 18 × 6 = 112 bytes.
            /// </summary>
            public Frame(BinaryReader reader)
            {
                // Read TimeStamp
                TimeStamp = reader.ReadUInt32();
                Skeleton = new SkeletonFrame(reader);
            }
            /// <summary>
            /// Used by Fake to build frames in memory without a reader.
            /// </summary>
            public Frame(uint timesStamp, SkeletonFrame skeleton)
            { 
                TimeStamp = timesStamp;
                Skeleton = skeleton;
            }
            #region Properties
            public uint TimeStamp { get; }
            public SkeletonFrame Skeleton { get; }
            #endregion
        }

        public class SkeletonFrame
        {
            /// <summary>
            /// Sets how many joints are read per frame, and Fake also uses it. They are keyed as
            /// JointType values 0 to 17, so the hip, neck, elbow and wrist joints that
            /// AddArtificialJoints looks up must fall in that range.
            /// </summary>
            public const int NumberOfJoints = 18;
            public SkeletonFrame(BinaryReader reader)
            {
                // Read all joints of the skeleton frame

                JointPositions = new Dictionary<JointType, Joint>();

                for (int i = 0; i < NumberOfJoints; i++)
                {
                    JointPositions.Add((JointType)i, new Joint(reader));
                }

                AddArtificialJoints();
            }

            /// <summary>
            /// Keeps the caller's dictionary itself rather than a copy, so the joints added by
            /// AddArtificialJoints also appear in the dictionary that was passed in.
            /// </summary>
            public SkeletonFrame(Dictionary<JointType, Joint> jointPositions)
            {
                JointPositions = jointPositions;

                AddArtificialJoints();
            }

            /// <summary>
            /// Looks up seven source joints with the indexer, so a dictionary that lacks any of
            /// them throws KeyNotFoundException. Each derived joint is added only when its key is
            /// absent, which means a value that was supplied for it is kept.
            /// </summary>
            private void AddArtificialJoints()
            {
                Joint hipRight = JointPositions[JointType.HipRight];
                Joint hipLeft = JointPositions[JointType.HipLeft];
                Joint neck = JointPositions[JointType.Neck];
                Joint elbowLeft = JointPositions[JointType.ElbowLeft];
                Joint elbowRight = JointPositions[JointType.ElbowRight];
                Joint wristLeft = JointPositions[JointType.WristLeft];
                Joint wristRight = JointPositions[JointType.WristRight];

                // Takes the midpoint of the two hips with integer division, which truncates toward
                // zero. For hip X values of 100 and -51, the result is 49 / 2 = 24.
                Joint spine = new Joint((short)((hipRight.X + hipLeft.X) / 2),
                                        (short)((hipRight.Y + hipLeft.Y) / 2),
                                        (short)((hipRight.Z + hipLeft.Z) / 2));

                if (!JointPositions.ContainsKey(JointType.Spine))
                {
                    JointPositions.Add(JointType.Spine, spine);
                }

                if (!JointPositions.ContainsKey(JointType.SpineMid))
                {
                    // Takes the midpoint between the derived spine and the neck, so it depends on
                    // the spine computed just above rather than on any Spine value already stored
                    // in the dictionary.
                    JointPositions.Add(JointType.SpineMid, new Joint((short)((spine.X + neck.X) / 2),
                                        (short)((spine.Y + neck.Y) / 2),
                                        (short)((spine.Z + neck.Z) / 2)));
                }

                if (!JointPositions.ContainsKey(JointType.HandLeft))
                {
                    // Extends the forearm by a third past the wrist. With an elbow X of 100 and a
                    // wrist X of 160, the result is 160 + 60 × 0.33 = 179.8, and the cast to short
                    // truncates it to 179.
                    JointPositions.Add(JointType.HandLeft, new Joint((short)(wristLeft.X + (wristLeft.X - elbowLeft.X) * 0.33),
                                                                    (short)(wristLeft.Y + (wristLeft.Y - elbowLeft.Y) * 0.33),
                                                                    (short)(wristLeft.Z + (wristLeft.Z - elbowLeft.Z) * 0.33)));
                }

                if (!JointPositions.ContainsKey(JointType.HandRight))
                {
                    JointPositions.Add(JointType.HandRight, new Joint((short)(wristRight.X + (wristRight.X - elbowRight.X) * 0.33),
                                                                    (short)(wristRight.Y + (wristRight.Y - elbowRight.Y) * 0.33),
                                                                    (short)(wristRight.Z + (wristRight.Z - elbowRight.Z) * 0.33)));
                }
            }
            #region Properties
            public Dictionary<JointType, Joint> JointPositions { get; }
            #endregion
        }

        public class Joint
        {
            public Joint(BinaryReader reader)
            {
                // Read Joint Position
                X = reader.ReadInt16();
                Y = reader.ReadInt16();
                Z = reader.ReadInt16();
            }
            public Joint(short x, short y, short z)
            {
                X = x;
                Y = y;
                Z = z;
            }
            #region Properties
            public short X { get; }
            public short Y { get; }
            public short Z { get; }
            #endregion
        }

        /// <summary>
        /// The header must be read first because it advances the stream past its own bytes. After
        /// that, frames are read while the position has not reached the length. An array shorter
        /// than the header, or trailing bytes that do not make up a whole frame, makes a
        /// BinaryReader read throw EndOfStreamException.
        /// </summary>
        public SkeletonData(Byte[] data)
        {
            // Read header and all frames
            using (MemoryStream ms = new MemoryStream(data))
            {
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    Header = new HeaderData(reader);

                    Frames = new List<Frame>();
                    var endPos = reader.BaseStream.Length;
                    while (reader.BaseStream.Position != endPos)
                    {
                        Frames.Add(new Frame(reader));
                    }
                }
            }
        }

        #region Fake
        private SkeletonData()
        { }
        /// <summary>
        /// Builds 10 frames with timestamps 0 to 9 on top of a default header.
        /// </summary>
        public static SkeletonData Fake()
        {
            SkeletonData sd = new SkeletonData();
            sd.Header = HeaderData.Fake();

            sd.Frames = new List<Frame>();

            for (int i = 0; i < 10; i++)
            {
                Dictionary<JointType, Joint> jointPositions = new Dictionary<JointType, Joint>();

                for (int j = 0; j < SkeletonFrame.NumberOfJoints; j++)
                {
                    // For joint j of frame i, X is (j % 2) × 200 + i × 50, Y is (j / 2) × 10 and Z
                    // is 2500. For example, j = 3 and i = 2 give (300, 10, 2500). Odd and even
                    // joints therefore sit 200 apart, and every frame shifts 50 along X.
                    jointPositions.Add((JointType)j, new Joint((short)((j % 2 * 200) + i * 50), (short)(j / 2 * 10), (short)2500));
                }

                sd.Frames.Add(new Frame((uint)i, new SkeletonFrame(jointPositions)));
            }


            return sd;
        }
        #endregion

        #region Properties
        public HeaderData Header
        {
            get;
            private set;
        }

        public List<Frame> Frames
        {
            get;
            private set;
        }
        #endregion
    }
}
