<?xml version="1.0" encoding="utf-8"?>
<!-- Turns the configuration report (MainWindow.ReportConfiguration) into an HTML page, styled by ConfigurationReport.css
     beside it: an element with child elements is a section headed by its name, with a table of its attributes and text
     elements (name, value) followed by its own sections. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />

  <xsl:template match="/">
    <html>
      <head>
        <title>Configuration report</title>
        <link rel="stylesheet" type="text/css" href="ConfigurationReport.css" />
      </head>
      <body>
        <h1>Configuration report</h1>
        <xsl:apply-templates select="*" />
      </body>
    </html>
  </xsl:template>

  <xsl:template match="*">
    <div class="section">
      <h2><xsl:value-of select="name()" /></h2>
      <table>
        <xsl:apply-templates select="@* | *[not(*)]" mode="row" />
      </table>
      <xsl:apply-templates select="*[*]" />
    </div>
  </xsl:template>

  <xsl:template match="@* | *" mode="row">
    <tr>
      <th><xsl:value-of select="name()" /></th>
      <td><xsl:value-of select="." /></td>
    </tr>
  </xsl:template>
</xsl:stylesheet>
