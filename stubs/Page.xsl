<?xml version="1.0" encoding="utf-8"?>
<!-- Stand-in for the Windows Phone SDK's XAML build: writes the partial class of a page's x:Class, with a
     field for each x:Name and the InitializeComponent that loads the embedded XAML and sets the fields. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml">
  <xsl:output method="text" encoding="utf-8" />
  <xsl:param name="path" />

  <xsl:template match="/*">
    <xsl:text>// Made from </xsl:text>
    <xsl:value-of select="$path" />
    <xsl:text> by stubs/Page.xsl.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace </xsl:text>
    <xsl:value-of select="substring-before(@x:Class, '.')" />
    <xsl:text>
{
    public partial class </xsl:text>
    <xsl:value-of select="substring-after(@x:Class, '.')" />
    <xsl:text>
    {
</xsl:text>
    <xsl:for-each select="//*[@x:Name]">
      <xsl:value-of select="concat('        internal ', local-name(), ' ', @x:Name, ';&#10;')" />
    </xsl:for-each>
    <xsl:text>
        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/NoteDictator;component/</xsl:text>
    <xsl:value-of select="$path" />
    <xsl:text>", UriKind.Relative));
</xsl:text>
    <xsl:for-each select="//*[@x:Name]">
      <xsl:value-of select="concat('            ', @x:Name, ' = (', local-name(), ')FindName(&quot;', @x:Name, '&quot;);&#10;')" />
    </xsl:for-each>
    <xsl:text>        }
    }
}
</xsl:text>
  </xsl:template>

</xsl:stylesheet>
