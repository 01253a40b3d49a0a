// aicc.js: browser test of the course player
// Browser
var IE6Above = false;
var strVersion = navigator.appVersion;
var nIndex1 = strVersion.indexOf("MSIE") + 5;
var nIndex2 = strVersion.indexOf(".", nIndex1)
if (nIndex1 >= 0 && nIndex2 > nIndex1) { IE6Above = (Number(strVersion.substring(nIndex1, nIndex2)) >= 6); }
var IE6 = IE6Above;
