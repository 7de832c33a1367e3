/*
 * Tints the sprite each frame with GetSpectorColor of a rounded, time-accumulated counter.
 */
using UnityEngine;

public class SpectorChange : MonoBehaviour
{
    tk2dBaseSprite _sprite;

    float _number;

    public float speed = 1;


    void Awake()
    {
        _sprite = GetComponent<tk2dBaseSprite>();
    }
   
    // Update is called once per frame
    void Update()
    {
        _number = _number + speed * Time.deltaTime;
        // At speed 1 the index rises about once per second.
        _sprite.color = Ref.app.GetSpectorColor(Mathf.RoundToInt(_number));


    }
}
