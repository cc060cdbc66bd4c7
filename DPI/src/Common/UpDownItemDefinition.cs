/*
 * Declares empty serializable subclasses of ElementDefinition; they add no members, so they differ
 * only by type, with index items split into linear and matrix kinds.
 */
using SOLRELIO.Configuration;
using System;

namespace SOLRELIO.Common
{
    [Serializable]
    public class UpDownItemDefinition : ElementDefinition
    {
    }

	[Serializable]
	public class ItemValueDefinition : ElementDefinition
	{
	}

	[Serializable]
	public class IndexItemDefintion : ItemValueDefinition
	{	   
	}

    [Serializable]
    public class LinearIndexItemDefintion : IndexItemDefintion
    {

    }

    [Serializable]
    public class MatrixIndexItemDefintion : IndexItemDefintion
    {

    }
}
