/*
 * Defines Car, a serializable record of owner, price and a file name, and Demo, which runs one Car
 * through the Serialize class's binary, SOAP and XML round trips, each keyed by its own name
 * string, and casts each result back to Car.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;    //BinaryFormatter
using System.Runtime.Serialization.Formatters.Soap;     //SoapFormatter
using System.Xml.Serialization;     //XmlSerializer
namespace PowerMonitor.Common
{
    /// <summary>
    /// [Serializable] is what the binary and SOAP formatters require, while XmlSerializer instead
    /// needs the public parameterless constructor and the public read/write properties.
    /// </summary>
    [Serializable]
    public class Car
    {
        private string _Price;
        private string _Owner;
        private string m_filename;

        [XmlElement(ElementName = "Price")]
        public string Price
        {
            get { return _Price; }
            set { _Price = value; }
        }
        [XmlElement(ElementName = "Owner")]
        public string Owner
        {
            get { return _Owner; }
            set { _Owner = value; }
        }
        public string Filename
        {
            get
            {
                return m_filename;
            }
            set
            {
                m_filename = value;
            }
        }
        /// <summary>
        /// Takes the owner first and the price second, the reverse of the field order; Filename
        /// stays null.
        /// </summary>
        public Car(string o, string p)
        {
            this.Price = p;
            this.Owner = o;
        }
        public Car() { }

    }
    /// <summary>
    /// 序列化和反序列化，下面是调用方法
    /// </summary>
    public class Demo
    {
        public void DemoFunction()
        {
            Car car = new Car("sampleowner", "120万");
            Serialize.BinarySerialize("Binary序列化", car);
            Serialize.SoapSerialize("Soap序列化", car);
            Serialize.XmlSerialize("XML序列化", car);

            Car car1 = (Car)Serialize.BinaryDeserialize("Binary序列化");
            Car car2 = (Car)Serialize.SoapDeserialize("Soap序列化");
            Car car3 = (Car)Serialize.XmlDeserailize("XML序列化");


        }
    }
}
