/*
 * Marker attribute with no members, placed on several User properties.
 */
using System;

namespace AViewer.Entitys
{
    class UnWriteJSONAttribute : Attribute
    {
    }
}
