/* DEMOS8 registers (cc2 C compiler); general RAM 0x00-0x7F, registers 0x80-0xFF */
#ifndef DEMOS8_H
#define DEMOS8_H
#define R       (*(volatile unsigned char *)0x82)
#define Z       (*(volatile unsigned char *)0x83)
#define Y       (*(volatile unsigned char *)0x84)
#define PFLAG   (*(volatile unsigned char *)0x86)
#define PCL     (*(volatile unsigned char *)0xCE)
#define PCH     (*(volatile unsigned char *)0xCF)
#define P0      (*(volatile unsigned char *)0xD0)
#define P1      (*(volatile unsigned char *)0xD1)
#define STKP    (*(volatile unsigned char *)0xDF)
#endif
