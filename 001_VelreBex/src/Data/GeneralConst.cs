namespace VelreBex.Data
{
    /// <summary>
    /// Constants shared by the library.
    /// </summary>
    public static class GeneralConst
    {
        /// <summary>
        /// XML schema of the view XML (namespace ViewCommon.Xmlns) as UnifiedView, Axis, Subset,
        /// SubsetDef, Rule and Except write it. The children of a view, subset and subset definition
        /// may come in any order, since the setters append elements they add.
        /// </summary>
        public const string ViewScheme = @"<xs:schema xmlns:xs=""http://www.w3.org/2001/XMLSchema"" xmlns:v=""http://www.zalvonix.com/palo/ViewXML"" targetNamespace=""http://www.zalvonix.com/palo/ViewXML"" elementFormDefault=""qualified"">
  <xs:element name=""view"">
    <xs:complexType>
      <xs:choice minOccurs=""0"" maxOccurs=""unbounded"">
        <xs:element name=""name"" type=""xs:string""/>
        <xs:element name=""connection"" type=""xs:string""/>
        <xs:element name=""cube"" type=""xs:string""/>
        <xs:element name=""headers"" type=""v:axis""/>
        <xs:element name=""rows"" type=""v:axis""/>
        <xs:element name=""columns"" type=""v:axis""/>
        <xs:element name=""subsetDef"" type=""v:subsetDef""/>
        <xs:element name=""expandMode"" type=""xs:string""/>
        <xs:element name=""pathMode"" type=""xs:int""/>
        <xs:element name=""zeroSuppression"" type=""xs:int""/>
      </xs:choice>
      <xs:attribute name=""guid"" type=""xs:string""/>
      <xs:attribute name=""schemaVersion"" type=""xs:decimal""/>
    </xs:complexType>
  </xs:element>
  <xs:complexType name=""axis"">
    <xs:sequence>
      <xs:element name=""subset"" type=""v:subset"" minOccurs=""0"" maxOccurs=""unbounded""/>
    </xs:sequence>
    <xs:attribute name=""reverseOrder"" type=""xs:boolean""/>
    <xs:attribute name=""skip"" type=""xs:boolean""/>
  </xs:complexType>
  <xs:complexType name=""subset"">
    <xs:choice minOccurs=""0"" maxOccurs=""unbounded"">
      <xs:element name=""rules"">
        <xs:complexType>
          <xs:sequence>
            <xs:element name=""rule"" type=""v:rule"" minOccurs=""0"" maxOccurs=""unbounded""/>
          </xs:sequence>
        </xs:complexType>
      </xs:element>
      <xs:element name=""except"" type=""v:except""/>
    </xs:choice>
    <xs:attribute name=""id"" type=""xs:string"" use=""required""/>
    <xs:attribute name=""hidden"" type=""xs:boolean""/>
    <xs:attribute name=""parent"" type=""xs:string""/>
    <xs:attribute name=""cellRef"" type=""xs:string""/>
    <xs:attribute name=""zeroSuppression"" type=""xs:string""/>
  </xs:complexType>
  <xs:complexType name=""rule"">
    <xs:sequence>
      <xs:element name=""name"" type=""xs:string""/>
      <xs:element name=""function"" type=""xs:string""/>
      <xs:element name=""element"" type=""xs:string"" minOccurs=""0"" maxOccurs=""unbounded""/>
    </xs:sequence>
  </xs:complexType>
  <xs:complexType name=""except"">
    <xs:sequence>
      <xs:element name=""position"" type=""xs:string""/>
      <xs:element name=""subset"" type=""v:subset""/>
    </xs:sequence>
  </xs:complexType>
  <xs:complexType name=""subsetDef"">
    <xs:choice minOccurs=""0"" maxOccurs=""unbounded"">
      <xs:element name=""dimension"">
        <xs:complexType>
          <xs:simpleContent>
            <xs:extension base=""xs:int"">
              <xs:attribute name=""default"" type=""xs:boolean""/>
            </xs:extension>
          </xs:simpleContent>
        </xs:complexType>
      </xs:element>
      <xs:element name=""subset"" type=""v:subset""/>
      <xs:element name=""stored"" type=""xs:string""/>
      <xs:element name=""indent"" type=""xs:int""/>
      <xs:element name=""alias1"" type=""xs:string""/>
      <xs:element name=""alias2"" type=""xs:string""/>
      <xs:element name=""aliasFormat"" type=""xs:int""/>
      <xs:element name=""propertynames"" type=""xs:string""/>
      <xs:element name=""properties"" type=""xs:string""/>
      <xs:element name=""basic"" type=""xs:string""/>
      <xs:element name=""text"" type=""xs:string""/>
      <xs:element name=""field"" type=""xs:string""/>
      <xs:element name=""sorting"" type=""xs:string""/>
      <xs:element name=""structural"" type=""xs:string""/>
    </xs:choice>
    <xs:attribute name=""id"" type=""xs:string"" use=""required""/>
  </xs:complexType>
</xs:schema>";
    }
}
