/*
 * Declares three serializable element definitions, for a method path collection, a method path and
 * a method page name, that add no members.
 */
namespace SOLRELIO.Common
{
    using System;

    using SOLRELIO.Configuration;

    [Serializable]
    public class MethodPathCollectionDefinition : ElementDefinition
    {

    }

    [Serializable]
    public class MethodPathDefinition : ElementDefinition
    {

    }

    [Serializable]
    public class MethodPageNameDefinition : ElementDefinition
    {

    }
}
