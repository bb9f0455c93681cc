using System;
using UnityEngine.UI;

[Obsolete]
public class CulledImage : Image {
}
