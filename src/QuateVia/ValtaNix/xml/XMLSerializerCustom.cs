/*
 * Converts objects to and from XML strings or files with XmlSerializer, using the type parameter
 * when reading and the object's runtime type when writing. Serialization errors are caught, logged
 * through Unity's Debug, and reported by the return value: default, null or false.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace QuateVia.ValtaNix.xml
{
    public class XMLSerializerCustom
    {
		public XMLSerializerCustom(){}
		
        public static T FromXML<T>(string str)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            

            using (StringReader reader = new StringReader(str))
            {
				try
				{
                	T o = (T)serializer.Deserialize(reader);
                	return o;
				}
                catch (Exception ex)
                {
					UnityEngine.Debug.LogException(ex);
                    // For reference types default(T) is null, but for a value type such as int it
                    // is 0, so a failure can't be told apart from a real zero.
                    return default(T);
                }
            }
        }

        public static T FromXML<T>(FileInfo xmlFile)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            TextReader reader = new StreamReader(xmlFile.FullName);
			
			try
			{
            	T o = (T)serializer.Deserialize(reader);
	            return o;
			}
            catch (Exception ex)
            {
				UnityEngine.Debug.Log(ex);
                return default(T);
            }
            finally
            {
                // Closing in finally releases the file handle whether deserialization succeeded or
                // threw.
                reader.Close();
            }
        }

        public static string ToXML(object o)
        {
            if (o == null)
            {
                Debug.LogError("Trying to serialize null object");
                return null;
            }
            
            // Using the runtime type means an instance of a derived class writes its own members
            // and root element.
            XmlSerializer serializer = new XmlSerializer(o.GetType());

            using (StringWriter writer = new StringWriter())
            {
				try
				{
                	serializer.Serialize(writer, o);
                	return writer.ToString();
				}
				catch (Exception ex)
                {
					Debug.LogException(ex);
                    return null;
                }
            }
        }

        public static bool ToXML(object o, FileInfo xmlFile)
        {
			if (o == null)
            {
                // Unlike the string overload, a null object fails here without logging anything.
                return false;
            }
			
			
            XmlSerializer serializer = new XmlSerializer(o.GetType());
            // StreamWriter with a path creates the file, or overwrites it if it already exists.
            TextWriter writer = new StreamWriter(xmlFile.FullName);    
			
			try
			{
            	serializer.Serialize(writer, o);
            	return true;
			}
            catch (Exception ex)
            {
				Debug.Log(ex);
                return false;
            }
            finally
            {
                // Close flushes buffered text to disk, so skipping it could leave the file
                // incomplete.
                writer.Close();
            }
        }
    }
}
