namespace SOLNOTEC.BaseClass.EntityModel
{
    using System;
    /// <summary>
    /// Names the host API entity or value that a class, an enum or an enum member stands for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Field)]
    public class SOLNOTECApiAttribute : Attribute
    {
        public SOLNOTECApiAttribute(string name)
        {
            this.Name = name;
        }
        public string Name { get; }
    }
}
