/*
 * Holds one custom field: its numeric ID, code, name and declared type, plus a separate value slot
 * for each kind (text, integer, float, date-time and boolean). Nothing in the class ties the
 * declared type to the slots. Setting one slot leaves the others at their defaults.
 */
using System;
using System.Runtime.InteropServices;

namespace Alrelia.SurroundSCM.API
{
    public class SSCMCustomField
    {
        private uint m_FieldID;
        private string m_FieldCode;
        private string m_FieldName;
        private CustomFieldType m_FieldType;
        private string m_FieldValue_Text;
        private int m_FieldValue_Int;
        private double m_FieldValue_Float;
        /// <summary>
        /// A boxed ValueType that holds a DateTime after construction. SetFieldValue_DateTime
        /// accepts any value type, so readers unbox with a DateTime cast.
        /// </summary>
        private ValueType m_FieldValue_DateTime;
        private bool m_FieldValue_Boolean;

        public SSCMCustomField()
        {
            this.m_FieldID = 0u;
            this.m_FieldCode = "";
            this.m_FieldName = "";
            // Before any setter runs, the type is Unknown and every slot holds its default: empty
            // text, 0, 0.0, default DateTime and false.
            this.m_FieldType = CustomFieldType.Unknown;
            this.m_FieldValue_Text = "";
            this.m_FieldValue_Int = 0;
            this.m_FieldValue_Float = 0.0;
            DateTime t;
            t = default(DateTime);
            this.m_FieldValue_DateTime = t;
            this.m_FieldValue_Boolean = false;
        }

        public uint GetFieldID()
        {
            return this.m_FieldID;
        }

        public string GetFieldCode()
        {
            return this.m_FieldCode;
        }


        public string GetFieldName()
        {
            return this.m_FieldName;
        }


        public CustomFieldType GetFieldType()
        {
            return this.m_FieldType;
        }


        public string GetFieldValue_Text()
        {
            return this.m_FieldValue_Text;
        }


        public int GetFieldValue_Int()
        {
            return this.m_FieldValue_Int;
        }

        public double GetFieldValue_Float()
        {
            return this.m_FieldValue_Float;
        }


        public ValueType GetFieldValue_DateTime()
        {
            return this.m_FieldValue_DateTime;
        }


        /// <summary>
        /// Marshalled as one byte, like the setter's parameter.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetFieldValue_Boolean()
        {
            return this.m_FieldValue_Boolean;
        }

        public void SetFieldID(uint FieldID)
        {
            this.m_FieldID = FieldID;
        }


        public void SetFieldCode(string FieldCode)
        {
            this.m_FieldCode = FieldCode;
        }

        public void SetFieldName(string FieldName)
        {
            this.m_FieldName = FieldName;
        }

        public void SetFieldType(CustomFieldType FieldType)
        {
            this.m_FieldType = FieldType;
        }

        public void SetFieldValue_Text(string FieldValue)
        {
            this.m_FieldValue_Text = FieldValue;
        }

        /// <summary>
        /// Takes a uint but stores an int through a cast. In the default unchecked context, values
        /// above int.MaxValue wrap: 4294967295 is stored as -1, and 2147483648 as -2147483648.
        /// </summary>
        public void SetFieldValue_Int(uint FieldValue)
        {
            this.m_FieldValue_Int = (int)FieldValue;
        }


        public void SetFieldValue_Float(double FieldValue)
        {
            this.m_FieldValue_Float = FieldValue;
        }


        public void SetFieldValue_DateTime(ValueType FieldValue)
        {
            this.m_FieldValue_DateTime = FieldValue;
        }


        public void SetFieldValue_Boolean([MarshalAs(UnmanagedType.U1)] bool FieldValue)
        {
            this.m_FieldValue_Boolean = FieldValue;
        }
    }
}
