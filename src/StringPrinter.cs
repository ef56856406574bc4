/*
 * Base for text printers, holding the line width in characters that SetOfValuesPrinter uses to
 * decide how many columns fit.
 */
using UnityEngine;

public class StringPrinter
{
    public int lineWidth = 150;
}
