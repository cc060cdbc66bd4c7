/*
 * Serializable definitions for wave controls. The combo box, list box and option set types add
 * nothing to their base. The check box, image and image-over-text types add properties, each
 * tagged with the ConfigXMLField name it is bound to. The check box also keeps a public flag that
 * records whether its checked value was ever assigned, so an explicit false can be told apart from
 * the default false.
 */
namespace SOLRELIO.Common
{
    using System;

    using SOLRELIO.Configuration;

    [Serializable]
    public class WaveComboBoxDefinition : WaveControlDefinition
    {
        public WaveComboBoxDefinition()
        {
        }

       
    }

    [Serializable]
    public class WaveListBoxDefinition : WaveControlDefinition
    {
        public WaveListBoxDefinition()
        {

        }

    }

    [Serializable]
    public class WaveOptionSetDefinition : WaveControlDefinition
    {
        public WaveOptionSetDefinition()
        {
        }
    }
    [Serializable]
    public class WaveCheckBoxDefinition : WaveControlDefinition
    {
        public WaveCheckBoxDefinition()
        {

        }
    
        /// <summary>
        /// Set to true by any assignment to Checked, including an assignment of false. Nothing in
        /// this class sets it back to false, so it stays true once Checked has been assigned; false
        /// means Checked was never set.
        /// </summary>
        public bool isChecked;
        private bool _checked;
        [ConfigXMLField("checked")]
        public bool Checked
        {
            get { return _checked; }
            set
            {
                _checked = value;
                // Marking the assignment here is what lets a reader distinguish checked="false"
                // from a missing value, since both leave _checked false.
                isChecked = true;
            }
        }

    }

    [Serializable]
    public class WaveImageDefinition : WaveControlDefinition
    {
        public WaveImageDefinition()
        {

        }
        /// <summary>
        /// Image values for the true and false states. Both are stored as given, with no checks,
        /// and stay null until assigned.
        /// </summary>
        private string _trueImage;
        private string _falseImage;
        [ConfigXMLField("onTrueImage")]
        public string TrueImage
        {
            get { return _trueImage; }
            set { _trueImage = value; }
        }
        
        [ConfigXMLField("onFalseImage")]
        public string FalseImage
        {
            get { return _falseImage; }
            set { _falseImage = value; }
        }
    }

    [Serializable]
    public class WaveImageOverTextControlDefinition : WaveControlDefinition
    {
        public WaveImageOverTextControlDefinition()
        {
        }
        /// <summary>
        /// Each state has a main image, a prefix image, a suffix image and a label. All eight are
        /// plain stored strings, null until assigned, and no setter validates or relates them.
        /// </summary>
        private string _trueImage;
        private string _truePrefixImage;
        private string _trueSufixImage;
        private string _falseImage;
        private string _falsePrefixImage;
        private string _falseSufixImage;
        private string _falseLabel;
        private string _trueLabel;

        /// <summary>
        /// These onTrue/onFalse field names follow the same pattern as WaveImageDefinition, which
        /// binds the same onTrueImage and onFalseImage names.
        /// </summary>
        [ConfigXMLField("onTrueImage")]
        public string TrueImage
        {
            get { return _trueImage; }
            set
            {
                _trueImage = value;
            }
        }
        [ConfigXMLField("onTruePrefixImage")]
        public string TruePrefixImage
        {
            get { return _truePrefixImage; }
            set
            {
                _truePrefixImage = value;
            }
        }
        [ConfigXMLField("onTrueSufixImage")]
        public string TrueSufixImage
        {
            get { return _trueSufixImage; }
            set
            {
                _trueSufixImage = value;
            }
        }
        [ConfigXMLField("onFalseImage")]
        public string FalseImage
        {
            get { return _falseImage; }
            set
            {
                _falseImage = value;
            }
        }
        [ConfigXMLField("onFalsePrefixImage")]
        public string FalsePrefixImage
        {
            get { return _falsePrefixImage; }
            set
            {
                _falsePrefixImage = value;
            }
        }

        [ConfigXMLField("onFalseSufixImage")]
        public string FalseSufixImage
        {
            get { return _falseSufixImage; }
            set
            {
                _falseSufixImage = value;
            }
        }
        [ConfigXMLField("onFalseLabel")]
        public string FalseLabel
        {
            get { return _falseLabel; }
            set
            {
                _falseLabel = value;
            }
        }
        [ConfigXMLField("onTrueLabel")]
        public string TrueLabel
        {
            get { return _trueLabel; }
            set
            {
                _trueLabel = value;
            }
        }
    }
}
