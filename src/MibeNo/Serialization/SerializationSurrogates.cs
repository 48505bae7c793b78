/*
 * Serialization surrogates that write Unity Vector3 and Quaternion values as named float entries
 * and read them back. Each must be registered with a surrogate selector for its type, and reading
 * expects exactly the key names the writer used: x, y, z, plus w for quaternions.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

namespace MibeNo.Serialization
{
    public static class SerializationSurrogates
    {
        public class Vector3Surrogate : ISerializationSurrogate
        {

            // Method called to serialize a Vector3 object
            public void GetObjectData(System.Object obj,
                                      SerializationInfo info, StreamingContext context)
            {

                // Unboxes the struct so each component can be stored as a named float entry.
                Vector3 v3 = (Vector3)obj;
                info.AddValue("x", v3.x);
                info.AddValue("y", v3.y);
                info.AddValue("z", v3.z);
            }

            // Method called to deserialize a Vector3 object
            public System.Object SetObjectData(System.Object obj,
                                               SerializationInfo info, StreamingContext context,
                                               ISurrogateSelector selector)
            {

                // obj arrives as a boxed Vector3; changing the unboxed copy leaves the box
                // untouched, so the filled copy is reboxed and returned, and callers must use the
                // return value.
                Vector3 v3 = (Vector3)obj;
                v3.x = (float)info.GetValue("x", typeof(float));
                v3.y = (float)info.GetValue("y", typeof(float));
                v3.z = (float)info.GetValue("z", typeof(float));
                obj = v3;
                return obj;
            }
        }

        public class QuaternionSurrogate : ISerializationSurrogate
        {

            // Method called to serialize a Quaternion object
            public void GetObjectData(System.Object obj,
                                      SerializationInfo info, StreamingContext context)
            {

                // Same scheme as Vector3, with a fourth entry for w.
                Quaternion q = (Quaternion)obj;
                info.AddValue("x", q.x);
                info.AddValue("y", q.y);
                info.AddValue("z", q.z);
                info.AddValue("w", q.w);
            }

            // Method called to deserialize a Quaternion object
            public System.Object SetObjectData(System.Object obj,
                                               SerializationInfo info, StreamingContext context,
                                               ISurrogateSelector selector)
            {

                // As with Vector3, the fields are set on an unboxed copy, which is reboxed and
                // returned, so the caller has to take the returned object.
                Quaternion q = (Quaternion)obj;
                q.x = (float)info.GetValue("x", typeof(float));
                q.y = (float)info.GetValue("y", typeof(float));
                q.z = (float)info.GetValue("z", typeof(float));
                q.w = (float)info.GetValue("w", typeof(float));
                obj = q;
                return obj;
            }
        }
    }
}
