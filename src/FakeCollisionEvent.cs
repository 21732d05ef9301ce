using UnityEngine;
using UnityEngine.Events;

//En este archivo se definen tipos de datos para poder recibirlos como parámetros en los eventos
//En unity, algunas cosas necesitan que se le indiquen tipos de variables antes de poder recibir parámetros en los eventos

[System.Serializable]
public class FakeCollisionEvent : UnityEvent<RaycastHit2D>{}
