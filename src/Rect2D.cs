using UnityEngine;
/// <summary>
/// 2d rectangle in x-z space.
/// left/bottom: the corner the rect starts from
/// width: extends from left towards -x
/// height: extends from bottom towards -z
/// </summary>
[System.Serializable]
public struct Rect2D
{
  public float left;
  public float bottom;
  public float width;
  /// <summary>
  /// 2d height, depth along z
  /// </summary>
  public float height;

  public Rect2D(float _left, float _bottom, float _width, float _height)
  {
    this.left = _left;
    this.bottom = _bottom;
    this.width = _width;
    this.height = _height;
  }

  public Vector3 leftBottomPoint
  {
    get { return new Vector3(left, 0, bottom); }
  }

  public Vector3 leftTopPoint
  {
    get
    {
      return leftBottomPoint + Vector3.back * height;
    }
  }

  public Vector3 RightBottomPoint
  {
    get
    {
      return leftBottomPoint + Vector3.left * width;
    }
  }

  public Vector3 RightTopPoint
  {
    get
    {
      return leftBottomPoint + Vector3.back * height + Vector3.left * width;
    }
  }

  /// <summary>
  /// Only bottom is moved by the target's z position; left keeps its original value.
  /// </summary>
  public static Rect2D GetTransformedRect(Rect2D rect, Transform target)
  {
    return new Rect2D(rect.left, rect.bottom + target.position.z, rect.width, rect.height);
  }

  /// <summary>
  ///  Move the input position into the area of a 2d rect
  /// </summary>
  /// <param name="position">input position</param>
  /// <param name="rect">playground area</param>
  /// <param name="_margin">distance kept from the edges</param>
  public static void ClampVector3(ref Vector3 position, Rect2D rect, float _margin = 0f)
  {
    // Both axes run from (left - width + margin) to (left - margin). For example, left 10, width
    // 20, margin 1 gives x clamped to -9..9.
    position.x = Mathf.Clamp(position.x, rect.left - rect.width + _margin, rect.left - _margin);
    position.z = Mathf.Clamp(position.z, rect.bottom - rect.height + _margin, rect.bottom - _margin);
  }

  public static bool ContainsPosition(Rect2D rect,Vector3 position)
  {
    // Edges count as inside, and no margin is applied.
    return (position.x <= rect.left && position.x >= rect.left-rect.width) &&
      (position.z <= rect.bottom && position.z >= rect.bottom - rect.height);
  }
  
  public static Vector3 GetRandomLocation(Rect2D rect, float margin = 0f)
  {
    Vector3 result = Vector3.zero;
    result.x = Random.Range(rect.left - rect.width + margin, rect.left - margin);
    result.z = Random.Range(rect.bottom - rect.height + margin, rect.bottom - margin);
    result.y = 0;
    return result;
  }

  public static Vector3 GetRandomLocation(Rect2D rect, float margin,float maxZ)
  {
    Vector3 result = Vector3.zero;
    result.x = Random.Range(rect.left - rect.width + margin, rect.left - margin);
    // Both z bounds are capped at maxZ, so the result never lies beyond maxZ. If maxZ is below the
    // rect, both bounds become maxZ.
    result.z = Random.Range(Mathf.Clamp(rect.bottom - rect.height + margin,-100000f,maxZ), Mathf.Clamp(rect.bottom - margin, -100000f, maxZ));
    result.y = 0;
    return result;
  }
}
