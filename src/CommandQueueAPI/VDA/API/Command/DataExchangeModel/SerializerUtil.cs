/*
 * Turns any payload or reply type into DataContractSerializer XML bytes and back; a round trip
 * works only when both calls use the same T.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    /// <summary>
    /// Serializer utility
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1507:Types should not extend certain base types",
        Justification = "This code is not used anymore, just kept in the source right now")]
    public sealed class SerializerUtil
    {
        /// <summary>
        /// The private constructor leaves the class usable only through its static methods.
        /// </summary>
        private SerializerUtil()
        {
        }

        public static Byte[] SerializePayload<T>(T payload)
        {
            using (var dc = new MemoryStream())
            {
                MemoryStream memSreamWrite = new MemoryStream();
                var dcSet = new DataContractSerializer(typeof (T));

                dcSet.WriteObject(memSreamWrite, payload);
                Byte[] dataBuffer = new byte[memSreamWrite.Length];
                // GetBuffer returns the whole internal buffer, which can be longer than the
                // written data, so only Length bytes are copied.
                Array.Copy(memSreamWrite.GetBuffer(), dataBuffer, dataBuffer.Length);
                return dataBuffer;
            }
        }

        public static T DeserializePayload<T>(Byte[] commandResponse)
        {
            using (var dc = new MemoryStream())
            {
                var memSream = new MemoryStream();
                memSream.Write(commandResponse, 0, commandResponse.Length);
                // Rewinds after writing; otherwise ReadObject would start at the end of the stream
                // and find no data.
                memSream.Position = 0;
                // Registers string[] as a known type, so members declared as object can hold a
                // string array.
                var knownTypes = new List<Type>
                {
                    typeof (String[])
                };
                var dcs = new DataContractSerializer(typeof (T), knownTypes);
                // A null array fails earlier, at commandResponse.Length; XML written for another
                // root type makes ReadObject throw instead of returning a value.
                return (T) dcs.ReadObject(memSream);
            }
        }
    }
}
