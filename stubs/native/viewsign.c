/* VIEW_SIGN.dll pen driver stand-in: written with the pen digitizer issue. */
