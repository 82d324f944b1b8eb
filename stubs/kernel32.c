/*
 * Stand-in for kernel32's GetStdHandle, which StdAct calls under Mono: maps -10, -11 and -12
 * (standard input, output and error) to the file descriptors 0, 1 and 2, which Mono takes as
 * the handles of the standard streams. Any other value gives -1, the invalid handle.
 * Built as libkernel32.so: gcc -shared -fPIC -o stubs/libkernel32.so stubs/kernel32.c
 */
#include <stdint.h>

intptr_t GetStdHandle(int val)
{
	if(val >= -12 && val <= -10)	return -10 - val;
	return -1;
}
