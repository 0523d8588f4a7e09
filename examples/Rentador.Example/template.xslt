<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:gd="urn:rentador:page-description">
  <xsl:template match="/DATA">
    <gd:document>
      <gd:set-page size="A5" origo-on-top="YES" margin-left="15" margin-top="15" margin-right="15" margin-bottom="15"/>
      <gd:page>
        <gd:text x="0" y="5" font-size="14">Szerződő: <xsl:value-of select="Name"/></gd:text>
        <gd:text x="0" y="15">Éves díj (Ft):</gd:text>
        <gd:number x="80" y="15"><xsl:value-of select="Premium"/></gd:number>
      </gd:page>
    </gd:document>
  </xsl:template>
</xsl:stylesheet>
