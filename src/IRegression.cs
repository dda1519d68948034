/*
 * CanRegress check, plus Regress, which takes a tier and returns a bool.
 */
using UnityEngine;

public interface IRegression
{
    bool CanRegress();
    bool Regress(int tier);
}
