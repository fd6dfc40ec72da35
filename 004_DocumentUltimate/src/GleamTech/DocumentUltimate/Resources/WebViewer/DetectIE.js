// Tells the viewer whether the browser is Internet Explorer, which it does not support.
window.GleamTechIsIE = /MSIE |Trident\//.test(navigator.userAgent);
